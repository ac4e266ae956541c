namespace AccesstoolLite.Communication.Generic
{
    /// <summary>
    /// Device functions, one nibble each: the send frame packs it as (~f &lt;&lt; 4) + f and the
    /// reply carries it in the high nibble of byte 3.
    /// </summary>
    public enum Funciones : byte
    {
        GetInfo = 0x01,
        SetPassword = 0x02,
        SetFecha = 0x03,
        GetEventos = 0x04,
        SetDeviceConfiguration = 0x05
    }
}
