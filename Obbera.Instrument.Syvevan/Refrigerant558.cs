/*
 * Converts between an instrument's refrigerant slots and a flat image of 129-byte records behind a
 * 4-byte header holding the record count and record size. Refrigerant558 maps slot indexes to EEP
 * ids through _refrigerantsIDs558. The RefrigerantList property and the ByteArray558 and
 * IdManagerHeader helpers share one layout: record 0 of the image goes to the last used slot, and
 * records 1 to n-1 go to slots 0 to n-2. The count is stored on the device as the id of the last
 * used slot, not as a number. Device access goes through ReadEepID and WriteEepID under lockObj,
 * and the setter writes the count, display order, records and active id before it calls
 * SynchronizeRAM.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Common.Logging;
using Obbera.Instrument.Obbera570;

// ReSharper disable once CheckNamespace
namespace Obbera.Instrument.Syvevan
{
    /// <summary>
    /// Holds the slot limit and a default name list. MaxNumberOfRefrigerants bounds
    /// CheckRefrigerants and NumberOfRefrigerantsMemory, while the device getter and setter in
    /// Refrigerant558 use their own cap of 42.
    /// </summary>
    public class Const551_558
    {
        private List<string> actualRefrigerants = new List<string>();
        /// <summary>
        /// 61 matches Refrigerant1 to Refrigerant61 in _refrigerantsIDs558, so a count up to this
        /// value always finds a slot id at index count - 1.
        /// </summary>
        public const int MaxNumberOfRefrigerants = 61;
        public const int MaxNumberRefrigerentsInstrument = 61;

        /// <summary>
        /// A static, mutable ArrayList, so a change made through it is seen by every user of the
        /// class.
        /// </summary>
        public static ArrayList DefaultRefrigerants = new ArrayList
        {
            "R11",
            "R12",
            "R123",
            "R1234YF",
            "R1234ZE",
            "R125",
            "R13B1",
            "R134A",
            "R14",
            "R142B",
            "R152A",
            "R161",
            "R22",
            "R227",
            "R23",
            "R290",
            "R32",
            "R401A",
            "R401B",
            "R401C",
            "R402A",
            "R402B",
            "R404A",
            "R406A",
            "R407A",
            "R407B",
            "R407C",
            "R407D",
            "R407F",
            "R408A",
            "R409A",
            "R410A",
            "R411A",
            "R412A",
            "R413A",
            "R414B",
            "R416A",
            "R417A",
            "R420A",
            "R421A",
            "R421B",
            "R422A",
            "R422B",
            "R422C",
            "R422D",
            "R424A",
            "R426A",
            "R427A",
            "R434A",
            "R437A",
            "R438A",
            "R502",
            "R503",
            "R507",
            "R508A",
            "R508B",
            "R600",
            "R600A",
            "R744 (CO2)"
        };
    }

    public class Refrigerant558 : Obbera570.Obbera570
    {
        /// <summary>
        /// Index i holds slot id 0x6065 + i. Index 0 is Refrigerant1, index 60 is Refrigerant61
        /// (0x60A1), and the last two entries, SetRefrigerant (0x60A2) and NoOfRefrigerants
        /// (0x60A3), continue the same run. A count n is encoded as the id at index n - 1, so n = 3
        /// gives 0x6067.
        /// </summary>
        private readonly EEPID558[] _refrigerantsIDs558 = 
        {
            EEPID558.Refrigerant1,
            EEPID558.Refrigerant2,
            EEPID558.Refrigerant3,
            EEPID558.Refrigerant4,
            EEPID558.Refrigerant5,
            EEPID558.Refrigerant6,
            EEPID558.Refrigerant7,
            EEPID558.Refrigerant8,
            EEPID558.Refrigerant9,
            EEPID558.Refrigerant10,
            EEPID558.Refrigerant11,
            EEPID558.Refrigerant12,
            EEPID558.Refrigerant13,
            EEPID558.Refrigerant14,
            EEPID558.Refrigerant15,
            EEPID558.Refrigerant16,
            EEPID558.Refrigerant17,
            EEPID558.Refrigerant18,
            EEPID558.Refrigerant19,
            EEPID558.Refrigerant20,
            EEPID558.Refrigerant21,
            EEPID558.Refrigerant22,
            EEPID558.Refrigerant23,
            EEPID558.Refrigerant24,
            EEPID558.Refrigerant25,
            EEPID558.Refrigerant26,
            EEPID558.Refrigerant27,
            EEPID558.Refrigerant28,
            EEPID558.Refrigerant29,
            EEPID558.Refrigerant30,
            EEPID558.Refrigerant31,
            EEPID558.Refrigerant32,
            EEPID558.Refrigerant33,
            EEPID558.Refrigerant34,
            EEPID558.Refrigerant35,
            EEPID558.Refrigerant36,
            EEPID558.Refrigerant37,
            EEPID558.Refrigerant38,
            EEPID558.Refrigerant39,
            EEPID558.Refrigerant40,
            EEPID558.Refrigerant41,
            EEPID558.Refrigerant42,
            EEPID558.Refrigerant43,
            EEPID558.Refrigerant44,
            EEPID558.Refrigerant45,
            EEPID558.Refrigerant46,
            EEPID558.Refrigerant47,
            EEPID558.Refrigerant48,
            EEPID558.Refrigerant49,
            EEPID558.Refrigerant50,
            EEPID558.Refrigerant51,
            EEPID558.Refrigerant52,
            EEPID558.Refrigerant53,
            EEPID558.Refrigerant54,
            EEPID558.Refrigerant55,
            EEPID558.Refrigerant56,
            EEPID558.Refrigerant57,
            EEPID558.Refrigerant58,
            EEPID558.Refrigerant59,
            EEPID558.Refrigerant60,
            EEPID558.Refrigerant61,
            EEPID558.SetRefrigerant,
            EEPID558.NoOfRefrigerants
        };

        /// <summary>
        /// Turns a 6-byte NoOfRefrigerants read (4 leading bytes, then a 16-bit id) back into a
        /// count by finding the id's index and adding one. It returns -1 when the id is not in the
        /// table. Example: bytes 4 and 5 equal to 0x67, 0x60 on a little-endian host give 0x6067,
        /// which is index 2, so the result is 3.
        /// </summary>
        public int ReadNumberOfValuesFromByteArray558(byte[] byLastRefId)
        {
            if (byLastRefId == null)
                ThrowError(DeviceError.CouldNotReadRefrigerantList);

            if (byLastRefId.Length != 6)
                ThrowError(DeviceError.CouldNotReadRefrigerantList);

            // BitConverter reads in host byte order, and this class writes ids low byte first, so
            // the two agree on little-endian hosts.
            var id = (EEPID558)BitConverter.ToUInt16(byLastRefId, 4);
            int maxRef = -1;
            for (int i = 0; i < _refrigerantsIDs558.Length; i++)
            {
                if (_refrigerantsIDs558[i] == id)
                {
                    // An id that matches one of the last two entries yields 62 or 63, above
                    // MaxNumberOfRefrigerants. This method does not cap the value; the
                    // RefrigerantList getter caps its own copy of this search at 42.
                    maxRef = i + 1;
                    break;
                }
            }
            
            return maxRef;
        }


        /// <summary>
        /// Copies one 131-byte device response into record i of an image. The response is a 4-byte
        /// status that must be zero, followed by 127 data bytes. The record starts at 4 + i * 129,
        /// so i = 2 fills bytes 262 to 388. The record's last two bytes are not touched and keep
        /// whatever byData already held.
        /// </summary>
        public void ReadOneRefrigerantFromByteArray558(byte[] byData, int i, byte[] byRef)
        {
            if (byRef == null)
                ThrowError(DeviceError.CouldNotReadRefrigerantList);

            if (byRef.Length != 127 + 4)
                ThrowError(DeviceError.CouldNotReadRefrigerantList);

            if (BitConverter.ToInt32(byRef, 0) != 0)
                ThrowError(DeviceError.CouldNotReadRefrigerantList);


            for (int c = 0; c < 127; c++)
            {
                byData[4 + i * 129 + c] = byRef[c + 4];
            }
        }

        /// <summary>
        /// Fills byNewRef with the first 127 bytes of record i + 1, which is the record that
        /// belongs in slot i because record 0 is kept for the last slot. For i = 0 it reads
        /// value[133] to value[259]. byNewRef must hold at least 127 bytes, and value must contain
        /// record i + 1.
        /// </summary>
        public void WriteOneRefrigerantToByteArray558(byte[] value, int i, byte[] byNewRef)
        {

            for (int c = 0; c < 127; c++)
            {
                byNewRef[c] = value[(4 + c) + (i + 1) * 129];
            }
        }

        /// <summary>
        /// Returns the id of the last used slot, which holds record 0 and is the one the set path
        /// makes active.
        /// </summary>
        public ushort GetCurrentRefrigerant(int numberOfRefrigerants)
        {
            // numberOfRefrigerants must be 1 to 63, or the array index throws. For example, n = 3
            // returns 0x6067.
            return (ushort)_refrigerantsIDs558[numberOfRefrigerants - 1];
        }

        /// <summary>
        /// Builds the display-order table. Byte 0 is the count, then one 10-byte entry per slot
        /// starts at 2 + 10 * slot: a little-endian slot id followed by 8 name bytes. For slots 0
        /// to n-2, the 8 bytes come from offset 10 of record slot + 1. The last slot's entry takes
        /// bytes 0 to 7 of record 0. byInfo must hold 2 + 10 * n bytes; with n = 3 the entries
        /// start at 2, 12 and 22.
        /// </summary>
        public void WriteRefrigerantsDisplayOrderToByteArray558(byte[] value, int numberOfRefrigerants, byte[] byInfo)
        {
            // Zeroing first leaves byte 1, and every entry past the last used slot, at 0.
            for (int i = 0; i < byInfo.Length; i++)
                byInfo[i] = 0;

            byInfo[0] = (byte)numberOfRefrigerants;

            for (int i = 0; i < numberOfRefrigerants - 1; i++)
            {
                var tmp = (ushort)_refrigerantsIDs558[i];
                byInfo[2 + 10 * i] = (byte)((tmp) & 0xFF);
                byInfo[2 + 10 * i + 1] = (byte)((tmp >> 8) & 0xFF);

                for (int k = 0; k < 8; k++)
                {
                    byInfo[2 + 10 * i + 2 + k] = value[14 + k + (i + 1) * 129];
                }
            }

            // Need to replace the '?' in last refrigerant
            for (int i = 0; i < 20; i++)
            {
                // This changes the first 20 bytes of record 0 in the caller's image in place. It
                // must run before the copy below so that the last entry gets '-' where the image
                // had '?'.
                if (value[4 + i] == '?')
                {
                    value[4 + i] = (byte)'-';
                }
            }

            // The last slot is filled on its own because its name comes from record 0, not from
            // record n.
            var lastTmp = (ushort)_refrigerantsIDs558[numberOfRefrigerants - 1];
            byInfo[2 + 10 * (numberOfRefrigerants - 1)] = (byte)((lastTmp) & 0xFF);
            byInfo[2 + 10 * (numberOfRefrigerants - 1) + 1] = (byte)((lastTmp >> 8) & 0xFF);

            for (int k = 0; k < 8; k++)
            {
                byInfo[2 + 10 * (numberOfRefrigerants - 1) + 2 + k] = value[4 + k];
            }
        }
        /// <summary>
        /// Encodes the count as the little-endian id of the last used slot, so n = 3 writes 0x67,
        /// 0x60. ReadNumberOfValuesFromByteArray558 reverses this.
        /// </summary>
        public void WriteNumberOfValuesToByteArray558(int numberOfRefrigerants, byte[] byNew)
        {
            var tmp = (ushort)_refrigerantsIDs558[numberOfRefrigerants - 1];
            byNew[0] = (byte)((tmp) & 0xFF);
            byNew[1] = (byte)((tmp >> 8) & 0xFF);
        }

        /// <summary>
        /// Fixed at MaxNumberOfRefrigerants. The file export uses it both as the last slot to fill
        /// and as the display-order capacity.
        /// </summary>
        public int NumberOfRefrigerantsMemory
        {
            get
            {
                Log.Info(m => m("Obbera558::get_NumberOfRefrigerantsMemory " + 
                    Const551_558.MaxNumberOfRefrigerants));
                return Const551_558.MaxNumberOfRefrigerants;
            }
        }

        /// <summary>
        /// Validates an image header and returns its record count. The header holds a 16-bit count
        /// at byte 0 and a record size at byte 2 that must be 129, and the total length must be
        /// exactly 4 + count * 129, e.g. 391 bytes for 3 records. The length is checked before the
        /// count is capped at 61, so an image of 70 records passes and only its first 61 are used.
        /// </summary>
        public int CheckRefrigerants(byte[] value)
        {
            if (value.Length < 4)
                ThrowError(DeviceError.IncorrectFileFormat);

            var numberOfRefrigerants = BitConverter.ToInt16(value, 0);
            var refSize = BitConverter.ToInt16(value, 2);
            if (refSize != 129)
                ThrowError(DeviceError.IncorrectFileFormat);

            if (value.Length != (4 + numberOfRefrigerants * refSize))
                ThrowError(DeviceError.IncorrectFileFormat);

            if (numberOfRefrigerants > Const551_558.MaxNumberOfRefrigerants)
                numberOfRefrigerants = Const551_558.MaxNumberOfRefrigerants;

            // Zero records would leave no record 0 for the last slot and make count - 1 equal -1
            // as an index in every caller.
            if (numberOfRefrigerants == 0)
                ThrowError(DeviceError.IncorrectFileFormat);
            return numberOfRefrigerants;
        }

        /// <summary>
        /// Builds the payload for slot idIndex from record idIndex + 1 and wraps it, under that
        /// slot's id, in an IdManager CRC header. Only the first 20 bytes have 0xFF turned into 0;
        /// the rest pass through as read.
        /// </summary>
        public byte[] WriteOneRefrigerantIdManagerHeader(byte[] value, int idIndex)
        {
            var byData = new byte[127];
            this.WriteOneRefrigerantToByteArray558(value, idIndex, byData);

            for (int i = 0; i < 20; i++)
            {
                if (byData[i] == 0xFF)
                    byData[i] = 0;
            }

            return IdManager.WriteIdManagerCRCHeader(
                    (ushort)_refrigerantsIDs558[idIndex], byData);
        }

        /// <summary>
        /// Builds a placeholder record from record 0. The pressure's bytes are placed at 20 to 23,
        /// and every other 0xFF byte is set to 0. numberOfRefrigerants is used directly as an index
        /// into _refrigerantsIDs558, so a value of 2 tags the record with 0x6067.
        /// </summary>
        public byte[] WriteNoRefrigerantWithIdManagerHeader(byte[] value,
            int numberOfRefrigerants, float pressure)
        {
            byte[] byNew = new byte[127];

            // Only indexes 0 to 3 of this result are read, so it must hold at least 4 bytes.
            byte[] byData = IdManager.StructureToByteArray(pressure);

            for (int i = 0; i < 127; i++)
            {
                if (i >= 20 && i < 20 + 4)
                {
                    byNew[i] = byData[i - 20];
                }
                else if (value[4 + i] == 255) // "????" for last 2 bytes
                {
                    byNew[i] = 0;
                }
                else byNew[i] = value[4 + i];
            }

            return IdManager.WriteIdManagerCRCHeader(
                (ushort)_refrigerantsIDs558[numberOfRefrigerants],
                                                                    byNew);
        }

        /// <summary>
        /// Allocates room for numberOfAllowedRefrigerant entries, which is 2 + 10 * 61 = 612 bytes
        /// when called from the file export. It fills the first numberOfRefrigerants entries and
        /// wraps the table under the InfoRefrigerant id. numberOfAllowedRefrigerant must not be
        /// below numberOfRefrigerants, or the fill runs past the buffer. The fill also rewrites '?'
        /// in the caller's image.
        /// </summary>
        public byte[] WriteDisplayOrderIdManagerHeader(byte[] value,
            int numberOfRefrigerants, int numberOfAllowedRefrigerant)
        {

            var byNew = new byte[2 + (2 + 8) * numberOfAllowedRefrigerant];
            this.WriteRefrigerantsDisplayOrderToByteArray558(value, numberOfRefrigerants, byNew);

            // Starting at 2 keeps the count byte as written, while 0xFF in any id or name byte
            // becomes 0.
            for (int i = 2; i < byNew.Length; i++)
            {
                if (byNew[i] == 0xFF)
                    byNew[i] = 0;
            }

            return IdManager.WriteIdManagerCRCHeader(
                (ushort)EEPID558.InfoRefrigerant, byNew);
        }


        /// <summary>
        /// Wraps the 2-byte count id from WriteNumberOfValuesToByteArray558 under the
        /// NoOfRefrigerants id.
        /// </summary>
        public byte[] WriteNoRefrigerantIdWithIdManagerHeader(int numberOfRefrigerants)
        {
            var byData = new byte[2];
            WriteNumberOfValuesToByteArray558(numberOfRefrigerants, byData);
            return IdManager.WriteIdManagerCRCHeader(
               (ushort)EEPID558.NoOfRefrigerants, byData);
        }


        /// <summary>
        /// The payload is two zero bytes followed by the active slot id, low byte first. The device
        /// setter instead puts n - 1 in the first byte.
        /// </summary>
        public byte[] WriteCurrentRefrigerantIdWithIdManagerHeader(int numberOfRefrigerants)
        {

            var currentRef = GetCurrentRefrigerant(numberOfRefrigerants);

            return IdManager.WriteIdManagerCRCHeader(
                (ushort)EEPID558.SetRefrigerant, new byte[]
                {
                    0x00,
                    0x00,
                    (byte)((currentRef) & 0xFF),
                    (byte)((currentRef >> 8) & 0xFF),
                        
                });
        }

        /// <summary>
        /// Sends a ReadEep request and returns the raw response. Callers expect 4 bytes before the
        /// data: 6 bytes for a 2-byte read and 131 for a 127-byte read.
        /// </summary>
        protected byte[] ReadEepID(EEPOffset offset, EEPID558 id, UInt16 length)
        {
            Log.Info(m => m("Obbera570_2010::ReadEepID"));
            byte[] byData;

            if (!_isConnected)
                ThrowError(DeviceError.NotConnected);

            // lock is reentrant on the same thread, so calls from RefrigerantList, which already
            // holds lockObj, do not block here.
            lock (lockObj)
            {

                // unknown 0, mem (0) , type, id, no bytes
                byData = new byte[8];
                // The request is two zero bytes followed by offset, id and requested length, each
                // a 16-bit value written low byte first. The id is cast to UInt16, which drops the
                // enum's upper 16 bits; those bits are zero for every member.
                byData[0] = 0x00;
                byData[1] = 0x00;
                byData[2] = (byte)(((UInt16)offset >> 0) & 0xff);
                byData[3] = (byte)(((UInt16)offset >> 8) & 0xff);
                byData[4] = (byte)(((UInt16)id >> 0) & 0xff);
                byData[5] = (byte)(((UInt16)id >> 8) & 0xff);
                byData[6] = (byte)((length >> 0) & 0xff);
                byData[7] = (byte)((length >> 8) & 0xff);

                var result = RPC(ProcID570.ReadEep, byData);
                if (result == null)
                    ThrowError(DeviceError.CouldNotReadRefrigerantList);


                return result;
            }
        }

        // if success return true
        protected bool WriteEepID(EEPOffset offset, EEPID558 id, byte[] byData)
        {
            Log.Info(m => m("Obbera570_2010::WriteEepID"));
            if (!_isConnected)
                ThrowError(DeviceError.NotConnected);

            lock (lockObj)
            {
                // unknown 0, mem (0) , type, id, no bytes
                var byPacket = new byte[8 + byData.Length];
                // The header matches ReadEepID, with the data length in bytes 6 and 7 and the data
                // from byte 8 on. Only the low 16 bits of the length are sent, so 512 gives 0x00,
                // 0x02.
                byPacket[0] = 0x00;
                byPacket[1] = 0x00;
                byPacket[2] = (byte)(((UInt16)offset >> 0) & 0xff);
                byPacket[3] = (byte)(((UInt16)offset >> 8) & 0xff);
                byPacket[4] = (byte)(((UInt16)id >> 0) & 0xff);
                byPacket[5] = (byte)(((UInt16)id >> 8) & 0xff);
                byPacket[6] = (byte)((byData.Length >> 0) & 0xff);
                byPacket[7] = (byte)((byData.Length >> 8) & 0xff);
                for (int i = 0; i < byData.Length; i++)
                {
                    byPacket[i + 8] = byData[i];
                }


                var byResult = RPC(ProcID570.WriteEep, byPacket);
                if (byResult == null)
                    ThrowError(DeviceError.CouldNotReadRefrigerantList);

                if (byResult.Length != 4)
                    ThrowError(DeviceError.CouldNotReadRefrigerantList);

                // The device answers with one 32-bit status. Zero means success; any other value
                // makes this return false, and every caller here then raises its own error.
                return (BitConverter.ToUInt32(byResult, 0) == 0);
            }
        }

        public bool IsAmmoniakEnabled()
        {
            // Passes the base class check through with no caching.
            return IsAmmoniakAllowed();
        }

        public bool IsH2OEnabled()
        {
            return IsH2OUsed();
        }

        /// <summary>
        /// Returns the same value as NumberOfRefrigerantsMemory but reads it from
        /// MaxNumberRefrigerentsInstrument, so the two constants can be changed apart.
        /// </summary>
        public int NoOfEnabledRefrigerants
        {
            get
            {

                Log.Info(m => m("Obbera558::NoOfEnabledRefrigerants " + 
                    Const551_558.MaxNumberRefrigerentsInstrument));
                return Const551_558.MaxNumberRefrigerentsInstrument;
            }
        }

        /// <summary>
        /// Reads or writes the whole list as one image in the layout CheckRefrigerants accepts,
        /// limited to 42 records in both directions.
        /// </summary>
        public byte[] RefrigerantList
        {
            get
            {
                Log.Info(m => m("Obbera558::RefrigerantList"));
                if (!_isConnected)
                    ThrowError(DeviceError.NotConnected);

                lock (lockObj)
                {
                    // The count is read first because it decides how many slots follow. The
                    // response is 4 leading bytes plus the 2-byte id.
                    var byData = ReadEepID(EEPOffset.Standard,
                        EEPID558.NoOfRefrigerants, 0x0002);

                    if (byData == null)
                        ThrowError(DeviceError.CouldNotReadRefrigerantList);

                    if (byData.Length != 4 + 2)
                        ThrowError(DeviceError.CouldNotReadRefrigerantList);

                    var id = (EEPID558)BitConverter.ToUInt16(byData, 4);
                    int maxRef = -1;
                    for (int i = 0; i < _refrigerantsIDs558.Length; i++)
                    {
                        if (_refrigerantsIDs558[i] == id)
                        {
                            maxRef = i + 1;
                            break;
                        }
                    }

                    Log.Info(m => m("actual number of refrigerants: " + maxRef));
                    // -1 means the stored id is not in the table.
                    if (maxRef < 0)
                        ThrowError(DeviceError.CouldNotReadRefrigerantList);

                    // Capping here matches the setter's cap, so stored counts from 43 to 63 read
                    // back as 42 records.
                    if (maxRef > 42)
                        maxRef = 42;

                    // The new array starts zeroed. A record whose read fails stays all zero, and
                    // the last 2 bytes of every record stay zero because only 127 are copied.
                    // Example: maxRef = 3 gives 391 bytes.
                    var returnValue = new byte[4 + 129 * maxRef];

                    returnValue[0] = (byte)maxRef;
                    returnValue[1] = (byte)(maxRef >> 8);
                    returnValue[2] = (byte)(129);
                    returnValue[3] = (byte)(129 >> 8);

                    // As on the set path, record 0 comes from the last slot and record i from
                    // slot i - 1, so an image written and read back keeps its order.
                    for (int i = 0; i < maxRef; i++)
                    {
                        try
                        {
                            // (i + maxRef - 1) % maxRef maps i = 0 to slot maxRef - 1 and each
                            // later i to slot i - 1. With maxRef = 3, the reads go to slots 2, 0
                            // and 1.
                            var byRef = ReadEepID(EEPOffset.Standard, 
                                this._refrigerantsIDs558[(i + maxRef - 1) % maxRef], 0x7f);
                            
                            if (byRef == null)
                                ThrowError(DeviceError.CouldNotReadRefrigerantList);

                            if (byRef.Length != 127 + 4)
                                ThrowError(DeviceError.CouldNotReadRefrigerantList);

                            if (BitConverter.ToInt32(byRef, 0) != 0)
                                ThrowError(DeviceError.CouldNotReadRefrigerantList);

                            for (int c = 0; c < 127; c++)
                            {
                                returnValue[4 + i * 129 + c] = byRef[c + 4];
                            }
                        }
                        catch (Exception e)
                        {
                            // ThrowError calls inside the try land here as well. One bad record is
                            // logged at debug level, and the loop goes on with the next one.
                            Log.Debug(m => m("Obbera570::get_Refrigerants exception " + e.Message));
                        }
                    }

                    return returnValue;
                }
            }
            set
            {
                Log.Info(m => m("Obbera570::set_Refrigerants"));
                if (!_isConnected)
                    ThrowError(DeviceError.NotConnected);

                lock (lockObj)
                {
                    var oldTimeout = _obberaProtokoll.Transactor.InitialTimeout;
                    // The timeout is raised to 5000 while the list is written. It is restored
                    // whether the write succeeds or throws.
                    _obberaProtokoll.Transactor.InitialTimeout = 5000;
                    try
                    {
                    
                        // These are the same checks as CheckRefrigerants, except that the cap
                        // below is 42 rather than MaxNumberOfRefrigerants.
                        if (value.Length < 4)
                            ThrowError(DeviceError.IncorrectFileFormat);

                        var numberOfRefrigerants = BitConverter.ToInt16(value, 0);
                        var refSize = BitConverter.ToInt16(value, 2);
                        if (refSize != 129)
                            ThrowError(DeviceError.IncorrectFileFormat);

                        if (value.Length != (4 + numberOfRefrigerants * refSize))
                            ThrowError(DeviceError.IncorrectFileFormat);

                        if (numberOfRefrigerants > 42)
                            numberOfRefrigerants = 42;

                        if (numberOfRefrigerants == 0)
                            ThrowError(DeviceError.IncorrectFileFormat);
                        
                        Log.Info(m => m("number of refrigerants: " + numberOfRefrigerants)); 

                        // write number of refrigerants
                        var byRef = new byte[2];
                        // The count goes to the device first, encoded as the id of slot n - 1.
                        // Later writes that fail do not undo it.
                        var tmp = (ushort)_refrigerantsIDs558[numberOfRefrigerants - 1];
                        byRef[0] = (byte)((tmp) & 0xFF);
                        byRef[1] = (byte)((tmp >> 8) & 0xFF);
                        if (!this.WriteEepID(EEPOffset.Standard, EEPID558.NoOfRefrigerants, byRef))
                            ThrowError(DeviceError.CouldNotReadRefrigerantList);

                        
                        // 512 bytes hold the largest table, 2 + 10 * 42 = 422 bytes at the cap,
                        // and every unused byte stays 0.
                        var byInfo = new byte[512];
                        for (int i = 0; i < byInfo.Length; i++) 
                            byInfo[i] = 0;

                        byInfo[0] = (byte)numberOfRefrigerants;
                        
                        // This builds the same table as
                        // WriteRefrigerantsDisplayOrderToByteArray558, but into a fixed 512-byte
                        // buffer with 0xFF left as read.
                        for (int i = 0; i < numberOfRefrigerants - 1; i++)
                        {
                            tmp = (ushort)_refrigerantsIDs558[i];
                            byInfo[2 + 10 * i] = (byte)((tmp) & 0xFF);
                            byInfo[2 + 10 * i + 1] = (byte)((tmp >> 8) & 0xFF);
                            for (int k = 0; k < 8; k++)
                            {
                                byInfo[2 + 10 * i + 2 + k] = value[14 + k + (i + 1) * 129];
                            }
                        }

                        // Need to replace the '?' in last refrigerant
                        for (int i = 0; i < 20; i++)
                        {
                            // The caller's image is changed in place, and record 0, written to the
                            // device below, also carries '-' where '?' was.
                            if (value[4 + i] == '?') value[4 + i] = (byte)'-';
                        }
                        tmp = (ushort)_refrigerantsIDs558[numberOfRefrigerants - 1];
                        byInfo[2 + 10 * (numberOfRefrigerants - 1)] = (byte)((tmp) & 0xFF);
                        byInfo[2 + 10 * (numberOfRefrigerants - 1) + 1] = (byte)((tmp >> 8) & 0xFF);
                        for (int i = 0; i < 8; i++)
                        {
                            byInfo[2 + 10 * (numberOfRefrigerants - 1) + 2 + i] = value[4 + i];
                        }

                        // write info refrigerants
                        if (!this.WriteEepID(EEPOffset.Standard, EEPID558.InfoRefrigerant, byInfo))
                            ThrowError(DeviceError.CouldNotReadRefrigerantList);

                        // write all refrigerants
                        Log.Info("write all refrigerants");
                        // Record i + 1 goes to slot i for i = 0 to n - 2. All 127 bytes are sent
                        // unchanged, 0xFF included, unlike the file export helpers.
                        for (int i = 0; i < numberOfRefrigerants - 1; i++)
                        {
                            byte[] byRefNormal = new byte[127];
                            for (int k = 0; k < 127; k++)
                            {
                                byRefNormal[k] = value[4 + k + (i + 1) * 129];
                            }

                            // The first 10 bytes are taken as the name and logged after decoding
                            // them as code page 437.
                            var refName = new byte[10];
                            for (int k = 0; k < 10; k++)
                            {
                                refName[k] = byRefNormal[k];
                            }

                            Log.Info("Refrigerant " + Codepage.CP437ToString(refName));
                            // write refrigerants
                            if (!WriteEepID(EEPOffset.Standard, _refrigerantsIDs558[i], byRefNormal))
                                ThrowError(DeviceError.CouldNotReadRefrigerantList);
                        }

                        // write last Refrigerant
                        var byRefLast = new byte[127];
                        // Record 0 fills slot n - 1, the same slot whose id encodes the count.
                        for (int i = 0; i < 127; i++)
                        {
                            byRefLast[i] = value[4 + i];
                        }

                        var refNameLast = new byte[10];
                        for (int i = 0; i < 10; i++)
                        {
                            refNameLast[i] = byRefLast[i];
                        }
                        Log.Info("Refrigerant (NoRefrigerant) " + Codepage.CP437ToString(refNameLast));
                        if (!WriteEepID(EEPOffset.Standard, _refrigerantsIDs558[numberOfRefrigerants - 1], byRefLast))
                            ThrowError(DeviceError.CouldNotReadRefrigerantList);
                        
                        // write id which should be active
                        byte[] byCurrent = new byte[4];
                        // Byte 0 is the slot index n - 1, byte 1 is zero, and the slot id follows
                        // low byte first. With n = 3 the payload is 2, 0, 0x67, 0x60.
                        byCurrent[0] = (byte)(numberOfRefrigerants - 1);
                        byCurrent[1] = (byte)(0);
                        var currentId = (ushort)_refrigerantsIDs558[numberOfRefrigerants - 1];
                        byCurrent[2] = (byte)((currentId) & 0xFF);
                        byCurrent[3] = (byte)((currentId >> 8) & 0xFF);
                        if (!WriteEepID(EEPOffset.Standard, EEPID558.SetRefrigerant, byCurrent))
                            ThrowError(DeviceError.CouldNotReadRefrigerantList);
                        
                    }
                    finally
                    {
                        _obberaProtokoll.Transactor.InitialTimeout = oldTimeout;
                    }
                }

                // Runs outside the lock and only after every write above succeeded; any exception
                // skips it.
                this.SynchronizeRAM();
            }
        }
    }

    /// <summary>
    /// EEP record ids. Refrigerant62 and Refrigerant63 share their values with SetRefrigerant and
    /// NoOfRefrigerants, so the slot ids form one unbroken run from 0x6065 to 0x60A3. ToString on
    /// 0x60A2 or 0x60A3 may return either name.
    /// </summary>
    public enum EEPID558 : uint
    {
        UserSettingsMisc = 0x600D,
        HeatPumpFact = 0x604A,
        PrinterSetting = 0x604B,
        NoOfRefrigerants = 0x60A3,
        SetRefrigerant = 0x60A2,
        InfoRefrigerant = 0x6064,

        Refrigerant1 = 0x6065,
        Refrigerant2 = 0x6066, 
        Refrigerant3 = 0x6067, 
        Refrigerant4 = 0x6068, 
        Refrigerant5 = 0x6069, 
        Refrigerant6 = 0x606A, 
        Refrigerant7 = 0x606B, 
        Refrigerant8 = 0x606C, 
        Refrigerant9 = 0x606D, 
        Refrigerant10 = 0x606E, 
        Refrigerant11 = 0x606F, 
        Refrigerant12 = 0x6070, 
        Refrigerant13 = 0x6071, 
        Refrigerant14 = 0x6072, 
        Refrigerant15 = 0x6073, 
        Refrigerant16 = 0x6074, 
        Refrigerant17 = 0x6075, 
        Refrigerant18 = 0x6076, 
        Refrigerant19 = 0x6077, 
        Refrigerant20 = 0x6078, 
        Refrigerant21 = 0x6079, 
        Refrigerant22 = 0x607A, 
        Refrigerant23 = 0x607B, 
        Refrigerant24 = 0x607C, 
        Refrigerant25 = 0x607D, 
        Refrigerant26 = 0x607E, 
        Refrigerant27 = 0x607F, 
        Refrigerant28 = 0x6080, 
        Refrigerant29 = 0x6081, 
        Refrigerant30 = 0x6082, 
        Refrigerant31 = 0x6083, 
        Refrigerant32 = 0x6084, 
        Refrigerant33 = 0x6085, 
        Refrigerant34 = 0x6086, 
        Refrigerant35 = 0x6087,
        Refrigerant36 = 0x6088, 
        Refrigerant37 = 0x6089, 
        Refrigerant38 = 0x608A, 
        Refrigerant39 = 0x608B, 
        Refrigerant40 = 0x608C,
        Refrigerant41 = 0x608D,
        Refrigerant42 = 0x608E,
        Refrigerant43 = 0x608F,
        Refrigerant44 = 0x6090,
        Refrigerant45 = 0x6091,
        Refrigerant46 = 0x6092,
        Refrigerant47 = 0x6093,
        Refrigerant48 = 0x6094,
        Refrigerant49 = 0x6095,
        Refrigerant50 = 0x6096,
        Refrigerant51 = 0x6097,
        Refrigerant52 = 0x6098,
        Refrigerant53 = 0x6099,
        Refrigerant54 = 0x609A,
        Refrigerant55 = 0x609B,
        Refrigerant56 = 0x609C,
        Refrigerant57 = 0x609D,
        Refrigerant58 = 0x609E,
        Refrigerant59 = 0x609F,
        Refrigerant60 = 0x60A0,
        Refrigerant61 = 0x60A1,
        Refrigerant62 = 0x60A2,
        Refrigerant63 = 0x60A3
    }
}
