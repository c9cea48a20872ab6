/*
 * Runs a firmware upgrade of one DS200 device over USB DFU. It starts the programmer CLI as a
 * child process and reads its text output. Callers set the CLI and hex paths and may replace the
 * three delegates that log lines, put the device into bootload mode and receive the result;
 * DoDfuProgram then runs DfuProgramThread on a worker task. That routine checks both paths and
 * counts DFU devices with GetDfuCount. If none is found, it asks the device to enter bootload mode
 * and polls until one appears; with exactly one, it calls CallStm32DfuProgram to write, verify,
 * erase the flag page and start the image. threadStatus and threadResult are the shared state that
 * allows one run at a time and carries its outcome.
 */
using System;
using System.Threading.Tasks;
using System.IO;
using System.IO.Ports;
using nbObvevoLibFirmwareUpgrader;
using RalveVik;
using System.Windows.Threading;
using System.Windows;
using System.Diagnostics;

namespace BackEnd
{
    public class Stm32cli
    {
        /// <summary>
        /// Shared instance that other code can use, although the public constructor still lets
        /// callers create separate instances with their own paths and delegates.
        /// </summary>
        public static Stm32cli stm32Cli = new Stm32cli();

        /// <summary>
        /// Outcome passed to the result delegate. DISCONNECT is reported partway through a run,
        /// after the bootload command succeeds, and is followed later by OK or ERROR.
        /// </summary>
        public enum ThreadResult
        {
            NONE = 0,
            ERROR = 1,
            DISCONNECT = 2,
            OK = 3,
        }
        
        /// <summary>
        /// Expected CLI version, split into three parts. A different version only produces a
        /// warning, but output with no version line makes GetDfuCount fail.
        /// </summary>
        const int TARGET_V_MA = 2;
        const int TARGET_V_MB = 15;
        const int TARGET_V_MC = 0;
        /// <summary>
        /// Used as the --erase page argument both after programming and in CallStm32FlagClear.
        /// </summary>
        const int STM32_BOOT_FLAG_PAGE_NO = 243;
        const int DS200_REBOOT_ADDR = 0x08080000;
        const int DS200_REBOOT_WAIT_MS = 1500;
        /// <summary>
        /// Compared against the captured ID after ToUpper, so a lower-case "0x" prefix in the CLI
        /// output still matches.
        /// </summary>
        const string DS200_DEVICE_ID_STR = "0X0495";

        public delegate void WriteLineDelegate(string str);
        /// <summary>
        /// Each of the three delegates starts as a console-based default; the setters below swap
        /// them in and ignore null, so a field is never null.
        /// </summary>
        private WriteLineDelegate WriteLine = DefaultWriteLine;
        public delegate bool Ds200BootloadCommandDelegate();
        private Ds200BootloadCommandDelegate Ds200BootloadCommand = DefaultDs200BootloadCommand;
        public delegate void Ds200BootloadResDelegate(ThreadResult res);
        private Ds200BootloadResDelegate Ds200BootloadRes = DefaultDs200BootloadRes;

        /// <summary>
        /// Replaced with new objects on each CallStm32DfuProgram call; the instances created here
        /// are never started.
        /// </summary>
        private Process programProcess = new Process();
        private ProcessStartInfo programStartInfo = new ProcessStartInfo();
        private string cliExePath;
        /// <summary>
        /// The default path is marked valid without checking that the file exists; only SetExePath
        /// checks existence.
        /// </summary>
        private bool cliExePathValid;
        private string hexPath;
        private bool hexPathValid;
        private enum ThreadStatus
        {
            INACTIVE,
            ACTIVE
        }
        /// <summary>
        /// ACTIVE from the moment DoDfuProgram accepts a run until DfuProgramThread reaches an exit
        /// path, so a second DoDfuProgram call in between is rejected.
        /// </summary>
        private ThreadStatus threadStatus;
        private ThreadResult threadResult;

        public Stm32cli()
        {
            cliExePath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
            cliExePath += @"\Azoteq\Obvevo DS200 Firmware Upgrader Tools\lib\stm32cli\bin\STM32_Programmer_CLI.exe";
            cliExePathValid = true;

            // No hex file is set at construction, so every run reports ERROR until SetHexPath
            // succeeds.
            hexPath = "";
            hexPathValid = false;
            threadStatus = ThreadStatus.INACTIVE;
            threadResult = ThreadResult.NONE;
        }

        public void SetWriteLine(WriteLineDelegate writeLine)
        {
            if (writeLine == null) return;
            WriteLine = writeLine;
        }

        public void SetDs200BootloadCommand(Ds200BootloadCommandDelegate ds200BootloadCommand)
        {
            if (ds200BootloadCommand == null) return;
            Ds200BootloadCommand = ds200BootloadCommand;
        }

        public void SetDs200BootloadRes(Ds200BootloadResDelegate ds200BootloadRes)
        {
            if (ds200BootloadRes == null) return;
            Ds200BootloadRes = ds200BootloadRes;
        }

        /// <summary>
        /// The FileInfo constructor throws on a null, empty or malformed path, and a missing file
        /// is thrown on purpose. Either way the catch clears the path and marks it invalid rather
        /// than keeping the previous one.
        /// </summary>
        public void SetExePath(string path)
        {
            try
            {
                FileInfo pathInfo = new FileInfo(path);
                if (!pathInfo.Exists) throw new Exception("!Exists");
                cliExePath = path;
                cliExePathValid = true;
            }
            catch
            {
                WriteLine("ERROR, invalid .exe path \"" + path + "\"");
                WriteLine("PWD= " + Directory.GetCurrentDirectory());
                cliExePath = "";
                cliExePathValid = false;
            }
        }

        /// <summary>
        /// Works the same way as SetExePath; a failed call also discards any hex path that was
        /// valid before.
        /// </summary>
        public void SetHexPath(string path)
        {
            try
            {
                FileInfo pathInfo = new FileInfo(path);
                if (!pathInfo.Exists) throw new Exception("!Exists");
                hexPath = path;
                hexPathValid = true;
            }
            catch
            {
                WriteLine("ERROR, invalid .hex path \"" + path + "\"");
                WriteLine("PWD= " + Directory.GetCurrentDirectory());
                hexPath = "";
                hexPathValid = false;
            }
        }

        private static void DefaultWriteLine(string str)
        {
            Console.WriteLine(str);
        }

        /// <summary>
        /// Always returns true. When no device wrapper is returned, the null-conditional call is
        /// skipped and the bootload request is not sent.
        /// </summary>
        private static bool DefaultDs200BootloadCommand()
        {
            Console.WriteLine("DS200_enter_bootload_serial_command, default stub");
            DeviceWrapper devDict = DeviceDictionary.GetDevDict(1);
            devDict?.ds200.Bootload();
            return true;
        }

        private static void DefaultDs200BootloadRes(ThreadResult res)
        {
            Console.WriteLine(string.Format("Stm32cli, {0}", res));
        }

        /// <summary>
        /// Returns true when the CLI listing could be parsed. A count of 0 or more than 1 returns
        /// true without checking the device ID, while a count of exactly 1 also requires the ID to
        /// match. On any early failure, dfuCount stays 0.
        /// </summary>
        public bool GetDfuCount(out int dfuCount, bool print = true)
        {
            dfuCount = 0;
            try
            {
                Process process = new Process();
                ProcessStartInfo startInfo = new ProcessStartInfo
                {
                    WindowStyle = ProcessWindowStyle.Hidden,
                    FileName = cliExePath,
                    Arguments = @"-l usb",
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    UseShellExecute = false,
                    CreateNoWindow = true
                };
                process.StartInfo = startInfo;
                // Standard output is read to the end before WaitForExit so that a full pipe buffer
                // cannot block the child process. The print flag only controls the version log
                // line.
                process.Start();
                // Read stdout entirely
                string stdout = process.StandardOutput.ReadToEnd();
                // Wait for the process to exit
                process.WaitForExit();

                string pattern1 = @"STM32CubeProgrammer v(\d+)\.(\d+)\.(\d+)";
                System.Text.RegularExpressions.Match match1 = System.Text.RegularExpressions.Regex.Match(stdout, pattern1);
                if (match1.Success)
                {
                    int versionMajorA = int.Parse(match1.Groups[1].Value);
                    int versionMajorB = int.Parse(match1.Groups[2].Value);
                    int versionMajorC = int.Parse(match1.Groups[3].Value);
                    if (print)
                    {
                        if (versionMajorA == TARGET_V_MA && versionMajorB == TARGET_V_MB && versionMajorC == TARGET_V_MC)
                        {
                            WriteLine(string.Format("STM32CubeProgrammer v{0}.{1}.{2}", versionMajorA, versionMajorB, versionMajorC));
                        }
                        else
                        {
                            WriteLine(string.Format("WARNING, STM32CubeProgrammer v{0}.{1}.{2}, implementation targeted for v{3}.{4}.{5}",
                                versionMajorA, versionMajorB, versionMajorC,
                                TARGET_V_MA, TARGET_V_MB, TARGET_V_MC
                                ));

                        }
                    }
                }
                else
                {
                    WriteLine(string.Format("ERROR, STM32CubeProgrammer implementation targeted for v{0}.{1}.{2}",
                                TARGET_V_MA, TARGET_V_MB, TARGET_V_MC
                                ));
                    return false;
                }

                // Multiline makes $ match at the end of a line, so the match runs from "DFU mode"
                // to the end of that line and the prefix is then cut off.
                string pattern2 = @"DFU mode.*$";
                System.Text.RegularExpressions.Match match2 = System.Text.RegularExpressions.Regex.Match(stdout, pattern2,
                    System.Text.RegularExpressions.RegexOptions.Multiline);
                string s = "";
                if (match2.Success)
                {
                    s = match2.Value.Substring("DFU mode".Length).Trim();
                }
                else
                {
                    WriteLine("ERROR, Stm32cli, GetDfuCount, 2");
                    return false;
                }

                // Example: a remaining text of ": 1" captures 1. If "connected" is matched first,
                // group 1 is empty and the count is set to 0.
                string pattern3 = @"connected|:\s*(\d+)";
                System.Text.RegularExpressions.Match match3 = System.Text.RegularExpressions.Regex.Match(s, pattern3);
                if (match3.Success)
                {
                    if (match3.Groups[1].Success)
                    {
                        dfuCount = int.Parse(match3.Groups[1].Value);
                    }
                    else
                    {
                        dfuCount = 0;
                    }
                    // Only a single-device listing goes on to the device ID check.
                    if (dfuCount != 1)
                    {
                        return true;
                    }
                }
                else
                {
                    WriteLine("ERROR, Stm32cli, GetDfuCount, 3");
                    return false;
                }

                string pattern4 = @"Device ID\s+:\s+(0x[0-9a-fA-F]+)";
                System.Text.RegularExpressions.Match match4 = System.Text.RegularExpressions.Regex.Match(stdout, pattern4);
                {
                    if (match4.Success)
                    {
                        if (match4.Groups[1].Value.ToUpper() == DS200_DEVICE_ID_STR)
                        {
                            return true;
                        }
                        else
                        {
                            WriteLine("ERROR, Stm32cli, GetDfuCount, unsupported device ID");
                            return false;
                        }
                    }
                    else
                    {
                        WriteLine("ERROR, Stm32cli, GetDfuCount, invalid device ID");
                        return false;
                    }
                }
            }
            catch
            {
                WriteLine("CATCH, Stm32cli, GetDfuCount");
                return false;
            }
        }

        /// <summary>
        /// Returns false when an exception is thrown or the CLI exits with a nonzero code; a
        /// process that fails to start still returns true.
        /// </summary>
        private bool CallStm32DfuProgram()
        {
            // Example: with hexPath C:\fw.hex the arguments are -c port=usb1 -w "C:\fw.hex" -V
            // --erase 243 -s 0x08080000, so write, verify, page erase and start all happen in one
            // CLI run.
            try
            {
                // https://learn.microsoft.com/en-us/dotnet/api/system.diagnostics.processstartinfo.arguments
                string par1 = @"-c port=usb1 -w ""{0}"" -V ";
                string par2 = String.Format(@" --erase {0} -s 0x{1:X08}", STM32_BOOT_FLAG_PAGE_NO, DS200_REBOOT_ADDR);
                string par3 = String.Format(par1, hexPath);
                string arguments = par3 + par2;
                Console.WriteLine(arguments);

                programProcess = new Process();
                programStartInfo = new ProcessStartInfo
                {
                    FileName = cliExePath,
                    Arguments = arguments
                };

                programProcess.StartInfo = programStartInfo;
                // "Upgrade done!" is shown only when the process starts and exits with code 0.
                if (programProcess.Start())
                {
                    programProcess.WaitForExit();
                    // A nonzero exit returns false before any success message or window change.
                    if (programProcess.ExitCode != 0)
                    {
                        programProcess.Dispose();
                        return false;
                    }

                    ViewModel.Instance.BusyVisibility = Visibility.Collapsed;
                    ViewModel.Instance.StatusVisibility = Visibility.Visible;
                    
                    ViewModel.Instance.AddMessage("Upgrade done!", System.Windows.Media.Brushes.Green);
                    ViewModel.Instance.AddMessage("-------------------------------------", System.Windows.Media.Brushes.Green);

                    // The pause leaves the success message visible for about a second; the window
                    // is then hidden through the application dispatcher, because it belongs to the
                    // UI thread.
                    Task.Delay(1000).Wait();
                    Application.Current.Dispatcher.Invoke(new Action(() => {
                        STFirmwareUpgrader.UpdateWindow.Hide();
                    }));

                    programProcess.Dispose();
                }
            }
            catch
            {
                WriteLine("CATCH, Stm32cli, CallStm32DfuProgram");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns true once the worker task is queued, not when programming finishes. The final
        /// outcome arrives only through the result delegate.
        /// </summary>
        public bool DoDfuProgram()
        {
            try
            {
                // Status and result are reset here, before the task starts, so the next call sees
                // ACTIVE right away.
                if (this.threadStatus == ThreadStatus.INACTIVE)
                {
                    this.threadStatus = ThreadStatus.ACTIVE;
                    this.threadResult = ThreadResult.NONE;
                    Task.Factory.StartNew(() =>
                    {
                        this.DfuProgramThread();
                    });
                    return true;
                }
                else
                {
                    WriteLine(string.Format("ERROR, Stm32cli, DoDfuProgram {0} {1}", threadStatus, threadResult));
                    return false;
                }
            }
            catch
            {
                WriteLine("CATCH, Stm32cli, DoDfuProgram");
                return false;
            }
        }

        /// <summary>
        /// Every exit path sets INACTIVE and reports through Ds200BootloadRes, so the while body
        /// runs only once and each continue ends the run. Any exception is turned into ERROR by the
        /// outer catch.
        /// </summary>
        private async void DfuProgramThread()
        {
            try
            {
            while (this.threadStatus != ThreadStatus.INACTIVE)
            {
                if (!cliExePathValid)
                {
                    WriteLine("ERROR, Stm32cli .exe file path invalid");
                    this.threadResult = ThreadResult.ERROR;
                    Ds200BootloadRes(this.threadResult);
                    this.threadStatus = ThreadStatus.INACTIVE;
                    continue;
                }

                if (!hexPathValid)
                {
                    WriteLine("ERROR, Stm32cli .hex file path invalid");
                    this.threadResult = ThreadResult.ERROR;
                    Ds200BootloadRes(this.threadResult);
                    this.threadStatus = ThreadStatus.INACTIVE;
                    continue;
                }

                int dfuCount;
                // This first check fails only on an unreadable listing or a wrong device ID; an
                // empty or crowded bus still returns true with a count.
                if (!this.GetDfuCount(out dfuCount))
                {
                    WriteLine("ERROR, Stm32cli, GetDfuCount");
                    this.threadResult = ThreadResult.ERROR;
                    Ds200BootloadRes(this.threadResult);
                    this.threadStatus = ThreadStatus.INACTIVE;
                    continue;
                }
   
                // With no DFU device present, the device is asked to enter bootload mode.
                // DISCONNECT is then reported, because the device is expected to leave its normal
                // connection.
                if (dfuCount == 0)
                {
                    ViewModel.Instance.AddMessage("Entering DFU mode...", System.Windows.Media.Brushes.Green);
                    ViewModel.Instance.AddMessage("-------------------------------------", System.Windows.Media.Brushes.Green);

                    if (!Ds200BootloadCommand())
                    {
                        WriteLine("ERROR, Stm32cli, Ds200Bootload");
                        this.threadResult = ThreadResult.ERROR;
                        Ds200BootloadRes(this.threadResult);
                        this.threadStatus = ThreadStatus.INACTIVE;
                        continue;
                    }

                    this.threadResult = ThreadResult.DISCONNECT;
                    Ds200BootloadRes(this.threadResult);
                }

                // try 3 times after Ds200 reboot
                int timeout_counter = 0;
                // Polls at most three times, 1500 ms apart, so a device that takes longer than
                // about 4.5 s (plus CLI time) to appear leads to the no-device error. The poll's
                // return value is ignored; a failed query leaves the count at 0.
                while (dfuCount == 0)
                {
                    await Task.Delay(DS200_REBOOT_WAIT_MS);
                    this.GetDfuCount(out dfuCount);
                    timeout_counter++;
                    if (timeout_counter == 3)
                    {
                        break;
                    }
                }

                // The count is checked again after polling, because the bootload step or a second
                // device can change it.
                if (dfuCount > 1)
                {
                    WriteLine(string.Format("ERROR, Stm32cli, more than 1 STM32 devices in DFU mode connected"));
                    ViewModel.Instance.AddMessage(
                        string.Format("More than 1 STM32 device in DFU mode connected"), System.Windows.Media.Brushes.Red);
                    this.threadResult = ThreadResult.ERROR;
                    Ds200BootloadRes(this.threadResult);
                    this.threadStatus = ThreadStatus.INACTIVE;
                    return;
                }
                else if (dfuCount == 0)
                {
                    WriteLine(string.Format("ERROR, Stm32cli, No STM32 device in DFU mode connected"));
                    ViewModel.Instance.AddMessage(
                        string.Format("No STM32 device in DFU mode connected"), System.Windows.Media.Brushes.Red);
                    this.threadResult = ThreadResult.ERROR;
                    Ds200BootloadRes(this.threadResult);
                    this.threadStatus = ThreadStatus.INACTIVE;
                    return;
                }
                else if (dfuCount == 1)
                {
                    ViewModel.Instance.AddMessage(
                         string.Format("1 STM32 device in DFU mode found, starting upgrade..."),
                         System.Windows.Media.Brushes.Green);
                    ViewModel.Instance.AddMessage("-------------------------------------", System.Windows.Media.Brushes.Green);
                    await Task.Delay(1000);
                    // The one-second delay before this call gives the user time to read the
                    // "starting upgrade" message before the CLI window opens.
                    if (!CallStm32DfuProgram())
                    {
                        WriteLine("ERROR, Stm32cli, CallStm32DfuProgram");
                        this.threadResult = ThreadResult.ERROR;
                        Ds200BootloadRes(this.threadResult);
                        this.threadStatus = ThreadStatus.INACTIVE;
                        continue;
                    }
                }

                // Reached only when exactly one device was programmed; every other outcome has
                // already exited.
                this.threadResult = ThreadResult.OK;
                Ds200BootloadRes(this.threadResult);
                this.threadStatus = ThreadStatus.INACTIVE;
            }
            }
            catch
            {
                // The status is reset before the result is reported, so a delegate that starts a
                // new run from this callback is accepted.
                WriteLine("CATCH, Stm32cli, DfuProgramThread");
                this.threadResult = ThreadResult.ERROR;
                this.threadStatus = ThreadStatus.INACTIVE;
                Ds200BootloadRes(this.threadResult);
            }
        }

        /// <summary>
        /// The return value only says whether the process ran without throwing; programOk reports
        /// whether the CLI exited with code 0. Only the flag page is erased; nothing is written or
        /// started.
        /// </summary>
        public bool CallStm32FlagClear(out bool programOk)
        {
            programOk = false;
            try
            {
                // https://learn.microsoft.com/en-us/dotnet/api/system.diagnostics.processstartinfo.arguments
                string par1 = @"-c port=usb1 ";
                // Example: the arguments become -c port=usb1  --erase 243, using the same page
                // number as the programming run.
                string par2 = String.Format(@" --erase {0}", STM32_BOOT_FLAG_PAGE_NO);
                string arguments = par1 + par2;
                Process flagClearProc = new Process();
                ProcessStartInfo startInfo = new ProcessStartInfo
                {
                    FileName = cliExePath,
                    Arguments = arguments
                };

                flagClearProc.StartInfo = startInfo;
                flagClearProc.Start();
                flagClearProc.WaitForExit();
                if (flagClearProc.ExitCode == 0)
                {
                    programOk = true;
                }
                else
                {
                    programOk = false;
                }
                flagClearProc.Dispose();
            }
            catch
            {
                WriteLine("CATCH, Stm32cli, CallStm32FlagClear");
                return false;
            }

            return true;
        }
        
    }
}
