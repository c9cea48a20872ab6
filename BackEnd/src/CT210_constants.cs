namespace BackEnd
{
    /// <summary>
    /// Choices of the bridge tools' commands. Copies of the callers name the same choice differently;
    /// names for one choice share one value. Values that the callers' byte comparisons prove are noted;
    /// the others are this back end's own codes, which the commands send as they are.
    /// </summary>
    public static class CT210_constants
    {
        /// <summary>Fast, medium, slow (proven: the engineering panel casts 1, 2, 3).</summary>
        public enum COMMS_SPEED
        {
            FAST = 1,
            MEDIUM = 2,
            SLOW = 3, COMMS_SPEED_100khz = 3,
        }

        /// <summary>I2C is the chip XML's CTSettings@CommsType default, 9.</summary>
        public enum COMMS_TYPE
        {
            TWI = 9,
            COMMS_DS200 = 10,
        }

        /// <summary>How the tool uses the chip's RDY line.</summary>
        public enum I2C_TYPE
        {
            NO_RDY = 0,
            RDY_ACTIVE_HIGH = 1,
            RDY_ACTIVE_LOW = 2,
            TWI = 3,
        }

        public enum I2C_PULLUP
        {
            NO_PULLUP = 0,
            PULLUP_ON = 1,
            PULLUP_4k7 = 2,
        }

        /// <summary>The tool pin the chip's RDY line is on.</summary>
        public enum I2C_RDYPIN
        {
            PIN4 = 4,
            RDY_PIN6 = 6,
            RDY_PIN8 = 8,
            RDY_PIN10 = 10,
        }

        public enum I2C_STOP
        {
            I2C_STOP_END = 0,
            BEFORE_CHANGE = 1,
            CT210_43SEC = 2,
        }

        /// <summary>Whether the tool polls the chip (CTSettings@I2CPolling, the engineering "I2C polling" check box).</summary>
        public enum I2C_POLL
        {
            TX_PHASE = 0,
            NONE = 1,
        }

        public enum I2C_FASTLEVELSHIFTERS
        {
            OFF = 0, DISABLE = 0, FAST_LEVELSHIFTER_OFF = 0,
        }

        public enum I2C_PORTNUM
        {
            PORT0 = 0, DEFAULT = 0, I2C_TOP = 0,
        }

        /// <summary>Size of a register address; AUTO leaves it to the tool.</summary>
        public enum I2C_ADDRSIZE
        {
            AUTO = 0,
            ADDR_1BYTE = 1, I2C_ADDR_7bit = 1,
            ADDR_2BYTE = 2,
        }

        public enum IC
        {
            IQS700 = 7,
        }

        public enum IC_TYPE
        {
            SPEC = 1,
        }

        /// <summary>Status byte [1] of an error reply (proven: callers compare it with 0x0E).</summary>
        public enum REPLY_STATUS
        {
            I2C_ERROR = 0x0E,
        }

        public enum INPUT_REPORTSTATUS
        {
            I2C_ERROR = 0x0E,
        }

        /// <summary>Whether the tool ends the next transfer with a STOP, or keeps the transaction open for a repeated start.</summary>
        public enum STOPBIT_CONTROL
        {
            STOPBIT_OFF = 0, STOP_BITS_OFF = 0, DISABLED = 0, CLOSE = 0, STOP_CONTROL_NORMAL = 0,
            STOPBIT_ON = 1, STOP_BITS_ON = 1, ENABLED = 1, OPEN = 1, STOP_CONTROL_ACK_MASTER_ADC_NACK_LAST_BYTE = 1,
        }

        /// <summary>Tool pins; CS is the chip select.</summary>
        public enum IO_NR
        {
            CS = 0,
            IO2 = 2,
            IO4 = 4,
            IO6 = 6,
            IO8 = 8,
            IO10 = 10,
        }

        /// <summary>Proven: ReadIO's reply byte [4] is 1 for low and 2 for high.</summary>
        public enum IO_STATE
        {
            LOW = 1, CS_LOW = 1,
            HIGH = 2, High = 2,
        }
    }

    /// <summary>Slots of DeviceDictionary; every tool is in slot 1.</summary>
    public enum devType
    {
        DevI2C = 1,
    }
}
