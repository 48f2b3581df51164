namespace ConfigurationStudio.Model
{
    /// <summary>
    /// Ids of the nodes that stand for the BACnet MS/TP data frame types (the values are the frame
    /// types); only these nodes add a "Transaction Type" column to the object details.
    /// </summary>
    public enum eNode5TT : uint
    {
        eT5_MSTP_Data_Expecting_Reply = 5,
        eT5_MSTP_Data_Not_Expecting_Reply = 6,
    }

    /// <summary>
    /// Ids of the read and write data sub-nodes; only these add a "Packet Type" column to the object
    /// details.
    /// </summary>
    public enum eSMASData : uint
    {
        eSMASD_Read_Data = 12,
        eSMASD_Write_Data = 15,
    }
}
