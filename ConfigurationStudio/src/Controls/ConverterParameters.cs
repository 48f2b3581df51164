namespace ConfigurationStudio.Controls
{
    /// <summary>
    /// Positions of the values in a value converter's multi-binding: value, radix and data type.
    /// </summary>
    public enum ConverterParameters
    {
        VALUE = 0,
        RADIX,
        DATATYPE,
        LAST
    }
}
