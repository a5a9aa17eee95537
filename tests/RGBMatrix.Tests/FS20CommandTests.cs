/*
 * Checks FS20Command's four-byte form (house code digits, then address digits at two bits each,
 * then the command byte), its command names and its equality.
 */
using RGBMatrix;
using Xunit;

namespace RGBMatrix.Tests
{
    public class FS20CommandTests
    {
        [Fact]
        public void BytesRoundTripKeepsEveryDigit()
        {
            // Every digit here lies between 1 and 4, the range that two bits per digit can hold.
            FS20Command command = new FS20Command() { HouseCode = 23424432, Adress = 3242, Command = 0x12 };

            byte[] bytes = command.FS20CommandToBytes();
            FS20Command back = FS20Command.BytesToFS20Command(bytes);

            // Each digit d is d - 1 in two bits, first digit on top: 2342 4432 gives 01 10 11 01, 11 11 10 01
            // and 3242 gives 10 01 11 01.
            Assert.Equal(new byte[] { 0x6D, 0xF9, 0x9D, 0x12 }, bytes);
            Assert.Equal(23424432, back.HouseCode);
            Assert.Equal(3242, back.Adress);
            Assert.Equal(0x12, back.Command);
            Assert.Equal(FS20Command.CommandToString(0x12), back.CommandString);
        }

        [Fact]
        public void ReceivedRecordReadsAsItsFirstFourBytes()
        {
            // Traced: 0x00 gives 1111 and 0xFF gives 4444. 0x1B is 00 01 10 11, which gives 1234.
            // 0x10 is the command. The fifth byte 0x99 shows up in none of the three fields.
            FS20Command command = FS20Command.BytesToFS20Command(new byte[] { 0x00, 0xFF, 0x1B, 0x10, 0x99 });

            Assert.Equal(11114444, command.HouseCode);
            Assert.Equal(1234, command.Adress);
            Assert.Equal(0x10, command.Command);
        }

        [Fact]
        public void CommandNamesTurnBackIntoTheirCodes()
        {
            // Codes 0 to 31 and 255 each have a name that StringToCommand maps back to the same
            // code, while 32 gets a name starting with "unbekannter".
            for (int code = 0; code < 32; code++)
            {
                Assert.Equal((byte)code, FS20Command.StringToCommand(FS20Command.CommandToString((byte)code)));
            }
            Assert.Equal(255, FS20Command.StringToCommand(FS20Command.CommandToString(255)));
            Assert.StartsWith("unbekannter", FS20Command.CommandToString(32));
        }

        [Fact]
        public void EqualsComparesHouseCodeAdressAndCommand()
        {
            FS20Command command = new FS20Command() { HouseCode = 12341234, Adress = 1111, Command = 1 };

            // CommandString is left out of the comparison, so "x" still matches; each following
            // line changes exactly one of the three compared fields.
            Assert.True(command.Equals(new FS20Command() { HouseCode = 12341234, Adress = 1111, Command = 1, CommandString = "x" }));
            Assert.False(command.Equals(new FS20Command() { HouseCode = 12341233, Adress = 1111, Command = 1 }));
            Assert.False(command.Equals(new FS20Command() { HouseCode = 12341234, Adress = 1112, Command = 1 }));
            Assert.False(command.Equals(new FS20Command() { HouseCode = 12341234, Adress = 1111, Command = 2 }));
        }
    }
}
