/*
 * Shared constants and enums for a byte-framed packet protocol: size limits, start-of-frame bytes,
 * CRC settings, frame format codes, parser results and the ordered parse states.
 */
namespace BackEnd
{
    public static class FRAME
    {
        public const byte DATA_LEN_MAX = 76;
        public const byte ASCII_SOF0 = 32;
        public const byte ASCII_SOF1 = 60;
        /// <summary>
        /// The CRC accumulator is 16 bits wide and starts at 0xFFFF.
        /// </summary>
        public const ushort CRC_INIT = 0xFFFF;
        public const bool CRC_ENABLED = true;

        /// <summary>
        /// Overhead counts the bytes around the data, so a standard frame carrying the full 76 data
        /// bytes totals 11 + 76 = 87 bytes.
        /// </summary>
        public const byte OVERHEAD_STD_LEN = 11;
        public const byte OVERHEAD_XTD_LEN = 27;
        public const byte LEN_MAX = 100;

        public const FrameFormat DFLT_FFORMAT = FrameFormat.STANDARD;

        public const byte FIELD_NONE = 0x00;
        public const byte DFLT_MSG_ID = 15;
        public const byte DFLT_MSG_CAT = 0;
        public const byte DFLT_MSG_SUBCAT = 0;
        public const byte DFLT_MSG_DIR = 0;
    }

    public enum FrameFormat : byte
    {
        NONE = 0x00,
        // Depreciated, STANDARD is preferred.
        STANDARD_DEPRECIATED = (byte)'A',
        /// <summary>
        /// Each format is stored as an ASCII letter's byte, so 'A' and 'a' are distinct values.
        /// </summary>
        STANDARD = (byte)'a',
        EXTENDED = (byte)'X',
        EXTENDED_UI = (byte)'Z'
    }

    public enum FrameResult : byte
    {
        NONE = 0x00,
        BUSY = 0x01,
        DONE = 0x02,
        BYTE_ERROR = 0x03,
        DISCARD_BYTE = 0x04,
        PTR_ERROR = 0x05
    }

    public enum FrameState : byte
    {
        // Must start at 0.
        INIT = 0x00,
        /// <summary>
        /// States are numbered consecutively in the order the fields appear.
        /// </summary>
        SOF0 = 0x01,
        SOF1 = 0x02,
        FFORMAT = 0x03,
        ADDR_DST = 0x04,
        ADDR_SRC = 0x05,

        MSG_ID = 0x06,
        MSG_CAT = 0x07,
        MSG_SUBCAT = 0x08,
        MSG_DIR = 0x09,

        MSG_LEN_1 = 0x0A,
        MSG_LEN_2 = 0x0B,
        DATA = 0x0C,
        CRC = 0x0D
    }
}
