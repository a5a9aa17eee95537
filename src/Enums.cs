namespace RGBMatrix
{
    /// <summary>
    /// Die Betriebsarten des TransferDialog (TransferDialog.Mode).
    /// </summary>
    public enum TransferMode
    {
        Read = 1,
        Write_Update = 2,
        Write_Send = 3,
        Clear = 4,
        OK = 5,
        NotNeeded = 6
    }

    /// <summary>
    /// Die Befehle für den Flash Speicher des Controllers.
    /// </summary>
    public enum OPCODE : byte
    {
        FLASHREAD = (byte)'L',
        FLASHWRITE = (byte)'S',
        FLASHERASE = (byte)'E',
        FLASHSET = (byte)'C'
    }

    /// <summary>
    /// Die Antworten des Controllers auf einen Flash Befehl.
    /// </summary>
    public enum ANSWER : byte
    {
        YES = 0x06,
        NO = 0x15
    }

    /// <summary>
    /// Die Bestätigung des Controllers für einen Display Befehl.
    /// </summary>
    public enum CommandAcknowledge : byte
    {
        Ack = 0x06
    }
}
