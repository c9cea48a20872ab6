/*
 * Appends device readings to a comma-separated text file and saves the settings tree as XML, all
 * through one static instance. StartLogging writes a header to filename.txt, then starts a thread
 * running HandleLogQueue, which drains log_msgs and hands rows to LogMessages. Producers add rows
 * to log_msgs, and AddXMLTree stamps the current settings with a time before serializing them next
 * to the text file.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Xml.Serialization;
using TreeSettingsModule;
using TreeSettingsModule.Views;

namespace CTManagerModule
{
    class Logging
    {
        /// <summary>
        /// Single shared instance: the view binds its logging window to it, and the reading thread
        /// adds rows to its queue.
        /// </summary>
        public static Logging log = new Logging();

        public Thread log_thread;
        public BlockingCollection<string[]> log_msgs = new BlockingCollection<string[]>();
        public string filename;
        /// <summary>
        /// Suffix for extra XML files; it starts at 1 and is raised before use, so the first extra
        /// file is filename_2.xml.
        /// </summary>
        public int xmlcounter = 1;

        public bool startloggingwithstreaming
        {
            get;
            set;
        }
        public bool islogging
        {
            get;
            set;
        }

        public void StartLogging()
        {
            // A new queue for each session; producers read the log_msgs field on every add, so
            // their rows go to the queue this call creates.
            log_msgs = new BlockingCollection<string[]>();
            File.AppendAllText(filename + ".txt", System.Environment.NewLine);
            // The header names 23 columns; each row's timestamp contains a comma, so its date and
            // time fill the first two.
            File.AppendAllText(filename + ".txt", "Date, Time, Ch0, Ch1, Ch2, Ch3, Ch4, Ch5, Ch6, Ch0_LTA, Ch1_LTA, Ch2_LTA, Ch3_LTA, Ch4_LTA, Ch5_LTA, Ch6_LTA, X-Value, Y-Value, System Flags(hex), Events(hex), Trackpad Flags(hex),ProxChannel0(hex), Touch Channels(hex)  ");
            File.AppendAllText(filename + ".txt", System.Environment.NewLine);
            log_thread = new Thread(() =>
            {
                HandleLogQueue();
            });

            log_thread.Start();
        }

        public void AddXMLTree()
        {
            TreeSettingsModel settings = TreeSettingsView.settings;
            DateTime temp = DateTime.Now;
            temp = temp.AddMilliseconds(100);
            // Current time plus 100 ms, e.g. 14:03:07.950 becomes 14:03:08.050; log rows use the
            // same format and offset.
            settings.TimeStamp = temp.ToString("yyyy.MM.dd,HH:mm:ss.fff");

            //Xml tree
            if (File.Exists(filename + ".xml") == true)
            {
                // Once filename.xml exists, each later call writes a new numbered file instead of
                // overwriting it.
                xmlcounter++;
                XmlSerializer xl = new XmlSerializer(typeof(TreeSettingsModel));
                TextWriter tw = new StreamWriter(filename + "_" + xmlcounter + ".xml");
                xl.Serialize(tw, TreeSettingsView.settings);
                tw.Close();

            }
            else
            {
                XmlSerializer xl = new XmlSerializer(typeof(TreeSettingsModel));
                TextWriter tw = new StreamWriter(filename + ".xml");
                xl.Serialize(tw, TreeSettingsView.settings);
                tw.Close();
            }
        }





        /// <summary>
        /// Writes rows in batches of 10. Rows still held in the batch are written when the queue
        /// ends; up to 9 such rows are not written if the thread is aborted.
        /// </summary>
        public void HandleLogQueue()
        {

            int count = 0;
            List<string[]> message = new List<string[]>();
            // Loop infinitely
            foreach (string[] log_msg in log_msgs.GetConsumingEnumerable())
            {
                count++;
            
                message.Add(log_msg);
                
                if (count == 10)
                {
                    LogMessages(message);
                    message.Clear();
                    count = 0;
                }

            }

            if (message.Count > 0)
            {
                LogMessages(message);
            }
        }

        public void LogMessages(List<string[]> lines)
        {
            foreach (string[] line in lines)
            {
                foreach (string dataEntry in line)
                {
                    // Every value gets a trailing comma, so {"a","b"} becomes "a,b," followed by a
                    // newline; each append opens the file again.
                    File.AppendAllText(filename + ".txt", dataEntry + ",");
                }
                File.AppendAllText(filename + ".txt", System.Environment.NewLine);
            }
        }
    }
}
