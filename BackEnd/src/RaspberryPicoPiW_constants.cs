/*
 * Decodes a raw byte frame into its header fields and its payload, and defines numeric command
 * codes grouped by device. DS200_parse reads fixed header bytes, then a little-endian 16-bit
 * payload length. It copies that many bytes starting at index 9 and hands them to DS200_message,
 * which splits them into single-byte fields, a timestamp, a 32-bit register value and a trailing
 * data buffer. Each command enum starts its group at its own hex base.
 */
using System;
using System.Linq;

namespace BackEnd

{
    //FRAME_DS200_message
    public class DS200_message
    {
        public int _transaction_type { get; set; }
        public int _status { get; set; }
        public int _identifier { get; set; }
        public int _peripheral_type { get; set; }
        public int _peripheral_select { get; set; }
        public byte[] _timestamp { get; set; } = new byte[4];
        public int _register_value { get; set; }
        public byte[] _data_buffer { get; set; }
        public int _length { get; set; }
        /// <summary>
        /// msg_length must match the payload length, because the trailing buffer size is derived
        /// from it rather than from data.Length.
        /// </summary>
        public DS200_message(byte[] data, ushort msg_length)
        {
            this._transaction_type = data[0];
            this._status = data[1];
            this._identifier = data[2];
            this._peripheral_type = data[3];
            this._peripheral_select = data[4];
            this._timestamp[0] = data[5];
            this._timestamp[1] = data[6];
            this._timestamp[2] = data[7];
            this._timestamp[3] = data[8];
            // Bytes 9 to 12 are read least significant first, so 0x78, 0x56, 0x34, 0x12 gives
            // 0x12345678; a value of 0x80 or more in data[12] makes the int negative.
            this._register_value = (data[12] << 24) | (data[11] << 16) | (data[10] << 8) | (data[9]);
            // The 13 header bytes of the payload are excluded, so a 32-byte payload leaves 19 data
            // bytes; a payload shorter than 13 makes the length negative and the array allocation
            // throws.
            this._length = msg_length - 13;
            int length = msg_length - 13;
            this._data_buffer = new byte[length];
            Buffer.BlockCopy(data, 13, this._data_buffer, 0, length);
        }
        public DS200_message()
        {

        }
    }
    //FRAME_DS200
    public class DS200_parse
    {
        public byte START_BYTE_0 { get; set; }
        public byte START_BYTE_1 { get; set; }
        public byte FRAME_FORMAT { get; set; }
        public byte[] ADDRESS_DEST { get; set; }
        public byte[] ADDRESS_SRC { get; set; }
        public byte SRC_DEV_TYPE { get; set; }
        public byte MSG_ID { get; set; }
        public byte MSG_CATEGORY { get; set; }
        public byte MSG_SUB_CATEGORY { get; set; }
        public byte MSG_DIR { get; set; }
        public ushort MSG_LENGTH { get; set; }
        public byte[] MSG_DATA { get; set; }
        public DS200_message MSG { get; set; }
        public byte CRC_1 { get; set; }
        public byte CRC_2 { get; set; }
        /// <summary>
        /// Expects the frame laid out as two start bytes, format, ID, category, sub-category,
        /// direction, a 2-byte length, the payload, then two CRC bytes.
        /// </summary>
        public DS200_parse(byte[] data)
        {
            this.START_BYTE_0 = data[0];
            this.START_BYTE_1 = data[1];
            this.FRAME_FORMAT = data[2];
            this.MSG_ID = data[3];
            this.MSG_CATEGORY = data[4];
            this.MSG_SUB_CATEGORY = data[5];
            this.MSG_DIR = data[6];
            // Low byte first: data[7]=0x20 and data[8]=0x00 give a length of 32.
            this.MSG_LENGTH = (ushort)((data[8] << 8) | (data[7]));
            // GetRange throws if fewer than MSG_LENGTH bytes follow index 9.
            this.MSG_DATA = (data.ToList().GetRange(9, this.MSG_LENGTH)).ToArray();
            this.MSG = new DS200_message(this.MSG_DATA, this.MSG_LENGTH);
            // The CRC bytes sit right after the payload, so with length 32 they are at indexes 41
            // and 42.
            this.CRC_1 = data[9 + this.MSG_LENGTH];
            this.CRC_2 = data[10 + this.MSG_LENGTH];
        }
    }
    public class RaspberryPicoPiW_constants
    {
        public enum DEVICE_SELECT
        {
            DEVICE_IQS7220A,
            DEVICE_IQS7320A,
            DEVICE_IQS9320_I2C,
            DEVICE_IQS9320_KS,
        };
        /// <summary>
        /// Members without explicit values number from 0, so these are 0, 1 and 2.
        /// </summary>
        public enum GENERAL_COMMANDS
        {
            CMD_SETUP,
            CMD_STOP_STREAMING,
            CMD_STOP_SERIAL_COMMS
        };

        public enum IQS7220A_COMMANDS
        {
            /// <summary>
            /// Later members count up by one from 0x10, so this group spans 0x10 to 0x17.
            /// </summary>
            CMD_IQS7220A_KS = 0x10,
            CMD_IQS7220A_I2C_READ_SINGLE,
            CMD_IQS7220A_I2C_WRITE_SINGLE,
            CMD_IQS7220A_I2C_READ_MULTI,
            CMD_IQS7220A_I2C_WRITE_MULTI,
            CMD_IQS7220A_STREAM_KS,
            CMD_IQS7220A_STREAM_I2C_READ_SINGLE,
            CMD_IQS7220A_STREAM_I2C_READ_MULTI,
        };

        public enum IQS7320A_COMMANDS
        {
            /// <summary>
            /// This group spans 0x20 to 0x29.
            /// </summary>
            CMD_IQS7320A_KS = 0x20,
            CMD_IQS7320A_I2C_READ_SINGLE,
            CMD_IQS7320A_I2C_WRITE_SINGLE,
            CMD_IQS7320A_I2C_READ_MULTI,
            CMD_IQS7320A_I2C_WRITE_MULTI,
            CMD_IQS7320A_AUTONOMOUS_MODE,
            CMD_IQS7320A_STANDBY_MODE,
            CMD_IQS7320A_STREAM_KS,
            CMD_IQS7320A_STREAM_I2C_READ_SINGLE,
            CMD_IQS7320A_STREAM_I2C_READ_MULTI,
        };

        public enum IQS9320_I2C_COMMANDS
        {
            CMD_IQS9320_I2C_READ_SINGLE = 0x30,
            CMD_IQS9320_I2C_WRITE_SINGLE,
            CMD_IQS9320_I2C_READ_MULTI,
            CMD_IQS9320_I2C_WRITE_MULTI,

            CMD_IQS9320_STREAM_I2C_READ_SINGLE,
            CMD_IQS9320_STREAM_I2C_READ_MULTI,
        };

        public enum IQS9320_KS_COMMANDS
        {
            /// <summary>
            /// This group spans 0x40 to 0x48.
            /// </summary>
            CMD_IQS9320_KS = 0x40,
            CMD_IQS9320_KS_I2C_READ_SINGLE,
            CMD_IQS9320_KS_I2C_WRITE_SINGLE,
            CMD_IQS9320_KS_I2C_READ_MULTI,
            CMD_IQS9320_KS_I2C_WRITE_MULTI,
            CMD_IQS9320_KS_STANDBY,
            CMD_IQS9320_KS_STREAM_KS,
            CMD_IQS9320_KS_STREAM_I2C_READ_SINGLE,
            CMD_IQS9320_KS_STREAM_I2C_READ_MULTI,
        };
    }
}
