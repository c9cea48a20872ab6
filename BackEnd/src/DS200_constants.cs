namespace BackEnd
{
    /// <summary>
    /// Choices of the DS200 set-up commands. Names for one choice share one value.
    /// </summary>
    public static class DS200_constants
    {
        /// <summary>I2C bus speed: 100 kHz, 400 kHz, 1 MHz, 3.4 MHz.</summary>
        public enum BUS_SPEED
        {
            STANDARD = 0,
            FAST = 1,
            FAST_PLUS = 2, _1000KHz = 2,
            FAST_PLUS_PLUS = 3,
        }

        public enum DEVICE_POLLING_STATE
        {
            POLLING_OFF = 0, HDK_DEVICE_POLLING_MODE_DIS = 0,
            POLLING_ON = 1, HDK_DEVICE_POLLING_MODE_EN = 1, ACTIVE = 1,
        }

        /// <summary>How the DS200 forces the chip's comms window open.</summary>
        public enum FORCE_COMMS
        {
            DISABLE = 0,
            START = 1,
            END = 2,
            START_END = 3,
            STRETCH = 4,
            POLLING = 5,
        }

        public enum INTERRUPT_STATE_SELECT
        {
            ACTIVE_LOW = 0, LOW = 0,
            ACTIVE_HIGH = 1,
        }

        public enum INTERRUPT_TYPES
        {
            DEVICE_READY_INTERRUPT = 0,
        }

        public enum IO_CONFIG_INPUT_OUTPUT
        {
            INPUT = 0,
            OUTPUT = 1, Out = 1,
        }

        /// <summary>Proven: the engineering panel casts the combo box index (0 = GPIO).</summary>
        public enum IO_CONFIG_TYPE
        {
            GPIO = 0, DIG = 0,
        }
    }
}
