namespace AccesstoolLite.Communication.Generic
{
    /// <summary>
    /// Result code of a reply (byte 5).
    /// </summary>
    public enum ErrorCode : byte
    {
        NoError = 0x00,
        PasswordIncorrecto = 0x01,
        ResultCodeNotRecognized = 0xFE
    }
}
