/*
 * Byte-sized codes for a message's category, direction and subcategory; each enum reserves 0x00 as
 * NONE, which is also the default value of any unset field of these types.
 */
namespace BackEnd
{
    #region Main Category
    public enum MsgCat : byte
    {
        NONE = 0x00,
        DUT_CONFIG = 0x01,
        DUT_INTERFACE = 0x02,
        DUT_POWER = 0x03,
        ETE_CONFIG = 0x04,
        ETE_INTERFACE = 0x05,
        ETE_POWER = 0x06
    }
    #endregion

    #region Messages config
    /// <summary>
    /// Direction codes run from 0x01 to 0x07 with no gaps.
    /// </summary>
    public enum MsgDir : byte
    {
        NONE = 0x00,
        GET = 0x01,
        SET = 0x02,
        QUEUE = 0x03,
        REPLY = 0x04,
        STREAMING = 0x05,
        ACK = 0x06,
        ERROR = 0x07
    }
    #endregion

    #region SubCategories
    /// <summary>
    /// Subcategory numbering restarts at 0x01 in each of these enums, so the same byte means
    /// different things depending on which enum reads it.
    /// </summary>
    public enum MsgSubCat_DutIntf : byte
    {
        NONE = 0x00,
        QUEUE_TRANSMISSION  = 0x01,
        SETUP_QUEUE = 0x02,
        SCAN_ADDRESSES = 0x03,
        ENTER_TEST_MODE = 0x04,
        INPUT_OUTPUT = 0x05
    }

    public enum MsgSubCat_DutPwr : byte
    {
        NONE = 0x00,
        CONFIG = 0x01,
        STATE = 0x02,
        MEASURE = 0x03,
        VPP_CONFIG = 0x04,
        VPP_STATE = 0x05
    }
    

    public enum MsgSubCat_DutConf : byte
    {
        NONE = 0x00,
        PERIPHERAL = 0x01,
        INTERRUPT = 0x02,
        TRANSMISSION = 0x03,
        DEVICE = 0x04,
        IO = 0x05
    }

    #endregion
}
