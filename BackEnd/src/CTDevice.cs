using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace BackEnd
{
    /// <summary>
    /// The CT210 HID bridge. Every report is 36 bytes, both ways.
    /// Host to tool: [0] report ID 0, [1] command, [2] payload length, [3..] payload.
    /// Tool to host: [0] report ID, [1] status, [2] command answered, [3] number of data bytes (a stream
    /// packet's sequence number within its sample), [4..35] data, at most 32 bytes.
    /// An error reply has status 0x0E, [4] 0 and [5] the error code (3 = I2C time-out).
    /// </summary>
    public class CTDevice
    {
        public const int REPORT_LEN = 36;
        public const int HEADER_LEN = 4;
        public const int CHUNK = 32;
        public const byte STATUS_OK = 0x01;
        public const byte STATUS_ERROR = 0x0E;
        public const byte STATUS_STREAM = 0x0F;
        public const byte ERR_NACK = 1;
        public const byte ERR_TIMEOUT = 3;

        public const byte CMD_VERSION = 0x01;
        public const byte CMD_POWER = 0x02;
        public const byte CMD_DUT_VOLTAGE = 0x03;
        public const byte CMD_LS_VOLTAGE = 0x04;
        public const byte CMD_IC_TYPE = 0x05;
        public const byte CMD_COMMS = 0x06;
        public const byte CMD_CONFIG_I2C = 0x07;
        public const byte CMD_STOPBIT = 0x08;
        /// <summary>Payload: stop, address length, address (high byte first), data.</summary>
        public const byte CMD_I2C_WRITE = 0x10;
        /// <summary>Payload: stop, address length, address (high byte first), count.</summary>
        public const byte CMD_I2C_READ = 0x11;
        /// <summary>Continues the open write (payload: stop, data) or read (payload: stop, count).</summary>
        public const byte CMD_I2C_WRITE_MORE = 0x12;
        public const byte CMD_I2C_READ_MORE = 0x13;
        public const byte CMD_IO_READ = 0x20;
        public const byte CMD_IO_WRITE = 0x21;
        public const byte CMD_IO_CONFIG = 0x22;
        /// <summary>Payload: mode, polling speed, duration (both 16 bit, low byte first), window, flag. Starts the stream.</summary>
        public const byte CMD_EVENT_MODE = 0x30;
        public const byte CMD_EVENT_MODE_700 = 0x31;
        public const byte CMD_STOP_STREAMING = 0x32;
        public const byte CMD_OPEN_COMMS_WINDOW = 0x33;
        /// <summary>One block of the streamed sample (payload: block, blocks, address length, address high byte first, length low, length high).</summary>
        public const byte CMD_STREAM_SETUP = 0x34;

        /// <summary>How long a command waits for its reply.</summary>
        internal int ReplyTimeoutMs = 1000;

        private readonly Stream stream;
        private readonly BlockingCollection<byte[]> replies = new BlockingCollection<byte[]>();
        private readonly object transaction = new object();
        private volatile bool streamingHeld;

        /// <summary>Stream packets as the tool sent them ([1] 0x0F, [3] sequence, [4..] data).</summary>
        public BlockingCollection<byte[]> read_queue { get; private set; } = new BlockingCollection<byte[]>();

        internal CTDevice(Stream stream)
        {
            this.stream = stream;
            new Thread(Listen) { IsBackground = true, Name = "CT210 reader" }.Start();
        }

        private void Listen()
        {
            byte[] buffer = new byte[REPORT_LEN];
            try
            {
                int n;
                while ((n = stream.Read(buffer, 0, REPORT_LEN)) > 0)
                {
                    byte[] report = buffer.Take(n).ToArray();
                    if (report.Length > 1 && report[1] == STATUS_STREAM)
                    {
                        if (!streamingHeld) read_queue.Add(report);
                    }
                    else
                    {
                        replies.Add(report);
                    }
                }
            }
            catch (Exception)
            {
                // The tool is gone or the stream was closed.
            }
            BackEnd.Instance.ReaderEnded(stream);
        }

        /// <summary>Sends one command and returns its reply; the tool's time-out reply when none came.</summary>
        internal byte[] Command(byte command, params byte[] payload)
        {
            byte[] report = new byte[REPORT_LEN];
            report[1] = command;
            report[2] = (byte)payload.Length;
            Array.Copy(payload, 0, report, 3, payload.Length);
            lock (transaction)
            {
                while (replies.TryTake(out _)) { }
                try
                {
                    stream.Write(report, 0, REPORT_LEN);
                    stream.Flush();
                }
                catch (Exception)
                {
                    return ErrorReply(command, ERR_TIMEOUT);
                }
                if (replies.TryTake(out byte[] reply, ReplyTimeoutMs)) return reply;
                return ErrorReply(command, ERR_TIMEOUT);
            }
        }

        /// <summary>The reply cut to its header and the data bytes it holds.</summary>
        internal static byte[] Trim(byte[] reply) =>
            reply.Length <= HEADER_LEN ? reply : reply.Take(HEADER_LEN + Math.Min(reply[3], reply.Length - HEADER_LEN)).ToArray();

        /// <summary>An error reply as the tool lays it out: [1] 0x0E, [2] the command, two data bytes: 0 and the error code.</summary>
        internal static byte[] ErrorReply(byte command, byte code) => new byte[] { 0, STATUS_ERROR, command, 2, 0, code };

        internal static bool IsOk(byte[] reply) => reply.Length > 1 && reply[1] == STATUS_OK;

        /// <summary>Reads count bytes from the register at address; reads longer than 32 bytes continue the transfer.</summary>
        internal byte[] Read(byte[] address, int count, bool stop)
        {
            List<byte> data = new List<byte>();
            byte[] reply = null;
            do
            {
                int n = Math.Min(CHUNK, count - data.Count);
                bool last = data.Count + n >= count;
                byte s = (byte)(last && stop ? 1 : 0);
                reply = data.Count == 0
                    ? Command(CMD_I2C_READ, new[] { s, (byte)address.Length }.Concat(address).Concat(new[] { (byte)n }).ToArray())
                    : Command(CMD_I2C_READ_MORE, s, (byte)n);
                reply = Trim(reply);
                if (!IsOk(reply)) return reply;
                data.AddRange(reply.Skip(HEADER_LEN));
            } while (data.Count < count);
            return reply.Take(HEADER_LEN).Concat(data).ToArray();
        }

        /// <summary>Writes data from the register at address; writes that do not fit one report continue the transfer.</summary>
        internal byte[] Write(byte[] address, byte[] data, bool stop)
        {
            int first = REPORT_LEN - 3 - 2 - address.Length;
            int done = 0;
            byte[] reply;
            do
            {
                int n = Math.Min(done == 0 ? first : REPORT_LEN - 4, data.Length - done);
                byte s = (byte)(done + n >= data.Length && stop ? 1 : 0);
                byte[] part = data.Skip(done).Take(n).ToArray();
                reply = Trim(done == 0
                    ? Command(CMD_I2C_WRITE, new[] { s, (byte)address.Length }.Concat(address).Concat(part).ToArray())
                    : Command(CMD_I2C_WRITE_MORE, new[] { s }.Concat(part).ToArray()));
                done += n;
            } while (IsOk(reply) && done < data.Length);
            return reply;
        }

        internal void HoldStreaming(bool hold) => streamingHeld = hold;

        internal void ClearQueue()
        {
            while (read_queue.TryTake(out _)) { }
        }
    }
}
