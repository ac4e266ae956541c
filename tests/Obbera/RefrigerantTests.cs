/*
 * Checks the refrigerant list handling of one instrument class against synthetic list images. A
 * written list must read back in order, malformed images must be refused with DeviceException, and
 * export must write a file whose size depends on the instrument type. Image builds the images and
 * Record cuts single records out of them.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Obbera.Instrument.Obbera570;
using Obbera.Instrument.Syvevan;
using Xunit;

namespace Tests.Obbera
{
    public class RefrigerantTests
    {
        /// <summary>A list image: count, record size 129, then the records, each named by its first bytes.</summary>
        private static byte[] Image(params string[] names)
        {
            // Byte 0 takes the count and byte 2 the record size; a count above 255 would wrap in
            // the byte cast.
            var image = new byte[4 + 129 * names.Length];
            image[0] = (byte)names.Length;
            image[2] = 129;
            for (var i = 0; i < names.Length; i++)
            {
                Encoding.ASCII.GetBytes(names[i]).CopyTo(image, 4 + 129 * i);
                // Bytes 20 to 126 of each record get values that differ from record to record, so
                // a swapped or shifted record fails the comparisons; bytes 127 and 128 stay zero.
                for (var c = 20; c < 127; c++)
                {
                    image[4 + 129 * i + c] = (byte)(i + c);
                }
            }
            return image;
        }

        private static byte[] Record(byte[] image, int index)
        {
            // Only the first 127 bytes of a record are taken, which leaves out its last two.
            return image.Skip(4 + 129 * index).Take(127).ToArray();
        }

        [Fact]
        public void ListWrittenToTheInstrumentReadsBackInItsOrder()
        {
            var refrigerant = new Refrigerant558();
            refrigerant.Connect();
            var image = Image("R??", "R134A", "R404A");
            var written = (byte[])image.Clone();

            refrigerant.RefrigerantList = written;
            var read = refrigerant.RefrigerantList;

            Assert.Equal(image.Length, read.Length);
            Assert.Equal(image.Take(4), read.Take(4));
            // The first record's leading name comes back as R-- instead of R??, while the rest of
            // it and the other records match byte for byte.
            Assert.Equal("R--", Encoding.ASCII.GetString(Record(read, 0), 0, 3));
            Assert.Equal(Record(image, 0).Skip(3), Record(read, 0).Skip(3));
            Assert.Equal(Record(image, 1), Record(read, 1));
            Assert.Equal(Record(image, 2), Record(read, 2));
        }

        [Fact]
        public void CheckRefrigerantsRefusesABadImage()
        {
            var refrigerant = new Refrigerant558();
            var image = Image("R134A", "R22");

            Assert.Equal(2, refrigerant.CheckRefrigerants(image));
            // A size byte of 128 is reported as IncorrectFileFormat; a truncated image and a
            // header announcing no records are refused as well.
            image[2] = 128;
            Assert.Equal(DeviceError.IncorrectFileFormat, Assert.Throws<DeviceException>(() => refrigerant.CheckRefrigerants(image)).Error);
            Assert.Throws<DeviceException>(() => refrigerant.CheckRefrigerants(Image("R134A").Take(100).ToArray()));
            Assert.Throws<DeviceException>(() => refrigerant.CheckRefrigerants(new byte[] { 0, 0, 129, 0 }));
        }

        [Fact]
        public void ExportWritesAFileOfTheFixedSizeOfTheType()
        {
            var folder = Archive.TempFolder();
            var refrigerant = new Refrigerant558();

            foreach (var type in new[] { 558, 560 })
            {
                var file = Path.Combine(folder, type + ".bin");
                Assert.True(new RefrigerantsBinFile558().Export(file, type, refrigerant, Image("R134A", "R404A", "R22")));
                // Types 560 and above give the larger file, lower types the smaller one.
                Assert.Equal(type >= 560 ? 10292 : 9176, new FileInfo(file).Length);
                // The active refrigerant (bytes 32, 33) is the last used slot, which the count (bytes 22, 23) names.
                var bytes = File.ReadAllBytes(file);
                Assert.Equal((ushort)EEPID558.Refrigerant3, BitConverter.ToUInt16(bytes, 22));
                Assert.Equal((ushort)EEPID558.Refrigerant3, BitConverter.ToUInt16(bytes, 32));
            }
            Directory.Delete(folder, true);
        }
    }
}
