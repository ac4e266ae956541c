namespace AccesstoolLite.Communication.Generic
{
    /// <summary>
    /// Result code of a reply (byte 5). None, NoError, Correcto, Ninguno and Ok are one value, 0.
    /// </summary>
    public enum ErrorCode : byte
    {
        None = 0x00,
        NoError = None,
        Correcto = None,
        Ninguno = None,
        Ok = None,
        PasswordIncorrecto = 0x01,
        ResultCodeNotRecognized = 0xFE
    }
}
