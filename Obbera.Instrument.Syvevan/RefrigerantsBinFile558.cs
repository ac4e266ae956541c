/*
 * Writes a refrigerant image to a binary file as a run of IdManager records. The file holds a
 * 6-byte lead, a size record, the count id, the active id and the display order. It continues with
 * definitions for slots 0 to n-2, records built from record 0 for slots n-1 to 60, a type header,
 * and 0xFF padding up to a fixed total. Export validates the image with CheckRefrigerants and
 * calls the private writers in that order, each writing straight to the shared stream, so the
 * padding step can size itself from the stream's length.
 */
using System.IO;
using Obbera.Instrument.Obbera570;

namespace Obbera.Instrument.Syvevan
{
    public class RefrigerantsBinFile558
    {
        /// <summary>
        /// This is the total the file is padded to: 10292 bytes when type is 560 or more, otherwise
        /// 9176.
        /// </summary>
        private const short FileSizeWithChecksum = 10292;
        private const short FileSizeWithoutChecksum = 9176;
        static byte[] FileSizeWithoutChecksumArray = {216, 35, 0, 0};

        public RefrigerantsBinFile558()
        {
        }

        /// <summary>
        /// The stream is opened before validation. A failing CheckRefrigerants or write leaves a
        /// created, possibly empty or partial, file; the stream is closed in every case.
        /// </summary>
        public bool Export(string fileName, int type, Refrigerant558 refrigerant, byte[] value)
        {
            
            using (var fileStream = new FileStream(fileName, 
                                FileMode.Create, FileAccess.Write))
            {
            
                var numberOfRefrigerants = refrigerant.CheckRefrigerants(value);

                WriteFirstBytes(fileStream);

                int absoluteFileSize = FileSizeWithoutChecksum;

                // type both picks the padded size here and is stored near the end by WriteType.
                if (type >= 560)
                {
                    absoluteFileSize = FileSizeWithChecksum;
                }

                WriteFileSizeBytes(fileStream, (short) absoluteFileSize);

                WriteNoRefrigerantIdWithIdManager(refrigerant, 
                        fileStream, numberOfRefrigerants);

                WriteCurrentRefrigerantID(refrigerant, 
                        fileStream, numberOfRefrigerants);

                WriteDisplayOrder(refrigerant, value, fileStream, 
                    numberOfRefrigerants);

                WriteRefrigerantDefinitions(refrigerant, value, fileStream, 
                    numberOfRefrigerants);

                FillListWithNoRefrigerants(refrigerant, value, fileStream, 
                    numberOfRefrigerants);

                WriteType(type, refrigerant, fileStream);

                // This must run last because it pads from the current stream length up to
                // absoluteFileSize.
                FillListWithFF(fileStream, (short) absoluteFileSize);
            }

            return true;
        }

        private static void WriteType(int type, Obbera570.Obbera570 refrigerant, FileStream fileStream)
        {
            var typeArray = IdManager.WriteIdManagerHeader(type);
            fileStream.Write(typeArray, 0, typeArray.Length);
        }

        private static void FillListWithNoRefrigerants(Refrigerant558 refrigerant, byte[] value, FileStream fileStream,
            int numberOfRefrigerants)
        {
            // Runs from slot n - 1 through slot 60, which writes 62 - n records. For n = 3 it
            // writes slots 2 to 60, 59 records, each a copy of record 0 with pressure 60 at bytes
            // 20 to 23.
            for (int i = numberOfRefrigerants - 1; i < refrigerant.NumberOfRefrigerantsMemory; i++)
            {
                var noRefrigerant = refrigerant.WriteNoRefrigerantWithIdManagerHeader(value, i, 60);
                fileStream.Write(noRefrigerant, 0, noRefrigerant.Length);
            }
        }

        private static void WriteRefrigerantDefinitions(Refrigerant558 refrigerant, byte[] value, FileStream fileStream,
            int numberOfRefrigerants)
        {
            // Slots 0 to n - 2 take records 1 to n - 1, matching the device setter.
            for (int i = 0; i < numberOfRefrigerants - 1; i++)
            {
                var oneRefrigerant = refrigerant.WriteOneRefrigerantIdManagerHeader(value, i);
                fileStream.Write(oneRefrigerant, 0, oneRefrigerant.Length);
            }
        }

        private static void WriteDisplayOrder(Refrigerant558 refrigerant, byte[] value, FileStream fileStream,
            int numberOfRefrigerants)
        {
            // The capacity is NumberOfRefrigerantsMemory, so the table is always 612 bytes before
            // its header, with unused entries zero.
            var displayOrder = refrigerant.WriteDisplayOrderIdManagerHeader(value, numberOfRefrigerants,
                refrigerant.NumberOfRefrigerantsMemory);
            fileStream.Write(displayOrder, 0, displayOrder.Length);
        }

 
        private static void FillListWithFF(FileStream fileStream,
            short absoluteFileSize)
        {
            // The stream must already be at least 6 bytes shorter than absoluteFileSize. Otherwise
            // the array size is negative, or the fixed indexes below fall outside the array.
            var byLastData = new byte[absoluteFileSize - (short) fileStream.Length];
            for (int i = 0; i < absoluteFileSize - (short) fileStream.Length; i++)
            {
                byLastData[i] = 0xFF;
            }
            // Bytes 0, 1, 4 and 5 of the padding are zeroed while the rest stay 0xFF.
            byLastData[0] = 0x00;
            byLastData[1] = 0x00;

            byLastData[4] = 0x00;
            byLastData[5] = 0x00;

            fileStream.Write(byLastData, 0, byLastData.Length);
        }

        private static void WriteCurrentRefrigerantID(Refrigerant558 refrigerant, 
            FileStream fileStream, int numberOfRefrigerants)
        {
            var currentRef = refrigerant.WriteCurrentRefrigerantIdWithIdManagerHeader(
                                numberOfRefrigerants);
            fileStream.Write(currentRef, 0, currentRef.Length);
        }

        private static void WriteNoRefrigerantIdWithIdManager(Refrigerant558 refrigerant, 
            FileStream fileStream, int numberOfRefrigerants)
        {
            var refId = refrigerant.WriteNoRefrigerantIdWithIdManagerHeader(
                            numberOfRefrigerants);

            fileStream.Write(refId, 0, refId.Length);
        }

        private static void WriteFirstBytes(FileStream fileStream)
        {
            // The 6-byte lead is five zero bytes then 56, written before any record.
            var firstBytes = new byte[6];
            for (int i = 0; i < 5; i++)
            {
                firstBytes[i] = 0x00;
            }
            firstBytes[5] = 56;

            fileStream.Write(firstBytes, 0, firstBytes.Length);
        }
        private static void WriteFileSizeBytes(FileStream fileStream, short fileSize)
        {
            // Record id 1 carries the four bytes of FileSizeWithoutChecksumArray followed by two
            // zero bytes.
            var fileSizeArr = IdManager.WriteIdManagerCRCHeader(1,
                                        new byte[] { FileSizeWithoutChecksumArray[0],
                                                FileSizeWithoutChecksumArray[1],
                                                FileSizeWithoutChecksumArray[2],
                                                FileSizeWithoutChecksumArray[3],
                                                0x00, 0x00 });

            fileStream.Write(fileSizeArr, 0, fileSizeArr.Length);
        }

    }
}
