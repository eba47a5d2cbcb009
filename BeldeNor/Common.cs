/*
 * Helpers for a serial-port program: running code on a control's own thread, listing COM1 to COM64
 * with presence flags, decoding a byte buffer into an object's properties, expanding a 16-bit word
 * into flags, and appending to a size-capped text log. ClasstoSting dumps an object's simple
 * properties as text and can pass that text to WriteLogFile. WriteLogFile shares the static
 * LogPath and LogFileRetain settings, and it fills in LogPath on its first write when no file name
 * is set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Reflection;

namespace BeldeNor
{
    public static class Common
    {
        #region Structures
        /// <summary>
        /// One entry per COM name; Present is true for names the OS reported and false for
        /// placeholders added by GetCOMPorts.
        /// </summary>
        public class LocalCOMPorts
        {
            /// <summary>
            /// Numeric part of the port name, used as the sort key.
            /// </summary>
            public int index { get; set; }
            public string DisplayName { get; set; }
            public string Value { get; set; }
            public bool Present { get; set; }
        }

        #endregion
        #region Delegates

        /// <summary>
        /// Takes the control itself, so InvokeIfRequired can hand obj back to the action.
        /// </summary>
        public delegate void InvokeIfRequiredDelegate<T>(T obj) where T : ISynchronizeInvoke;
        #endregion

        #region Public Members
        /// <summary>
        /// When true, WriteLogFile copies an oversized log to a timestamped file before deleting
        /// it; when false the old lines are simply dropped.
        /// </summary>
        public static bool LogFileRetain = false;
        /// <summary>
        /// May hold a folder with no file name or a full file path; WriteLogFile adds a file name
        /// when none is present.
        /// </summary>
        public static string LogPath { get; set; }
        #endregion

        /// <summary>
        /// When called off the owning thread, Invoke marshals the action and blocks until it
        /// returns; otherwise the action runs directly on the current thread.
        /// </summary>
        public static void InvokeIfRequired<T>(this T obj, InvokeIfRequiredDelegate<T> action) where T : ISynchronizeInvoke
        {
            if (obj.InvokeRequired)
            {
                obj.Invoke(action, new object[] { obj });
            }
            else
            {
                action(obj);
            }
        }

        /// <summary>
        /// Returns reported ports plus placeholders for every missing number from 1 to 64, sorted
        /// by number. For example, if the OS reports COM3 and COM10, the result has 64 entries with
        /// only those two Present. Reported ports above 64 are kept as extra entries.
        /// </summary>
        public static List<LocalCOMPorts> GetCOMPorts()
        {
            int num;
            // Only names whose text after removing "COM" parses as an int are kept;
            // Convert.ToInt16 throws for a number outside the short range even though int.TryParse
            // accepted it.
            List<LocalCOMPorts> COMStructure = SerialPort.GetPortNames().Where(a => int.TryParse(a.Replace("COM", ""), out num)).Select(a => new LocalCOMPorts() { index = Convert.ToInt16(a.Replace("COM", "")), DisplayName = string.Format("{0}", a), Value = a, Present = true }).ToList();
            for (int i = 1; i <= 64; i++)
            {
                string iname = string.Format("COM{0}", i);
                // Skips numbers already reported, so no name appears twice.
                if (COMStructure.Where(p => p.Value == iname).Count() == 0)
                {
                    COMStructure.Add(new LocalCOMPorts() { index = i, DisplayName = string.Format("COM{0}", i), Value = string.Format("COM{0}", i), Present = false });
                }
            }
            return COMStructure.OrderBy(p => p.index).ToList();
        }
        /// <summary>
        /// Walks T's public properties and reads each supported type (byte, sbyte, UInt16, UInt32,
        /// Int16, float) from data in sequence from startOffSet. Properties of other types,
        /// including int, are skipped without consuming bytes. Multi-byte values use BitConverter,
        /// so byte order follows BitConverter.IsLittleEndian. Reading past the end of data throws.
        /// </summary>
        public static T ProcessPacket<T>(byte[] data, uint startOffSet = 0) where T : new()
        {
            T item = new T();
            int startInd = (int)startOffSet;
            try
            {

                // The buffer layout is matched against the order GetProperties returns, which .NET
                // does not promise to be declaration order.
                System.Reflection.PropertyInfo[] objProperties = item.GetType().GetProperties();
                {
                    for (int i = 0; i < objProperties.Length; i++)
                    {
                        if (objProperties[i].PropertyType.IsValueType)
                        {
                            if (objProperties[i].PropertyType == typeof(byte))
                            {
                                item.GetType().GetProperties().FirstOrDefault(x => x.Name == objProperties[i].Name).SetValue(item, data[startInd], null);
                                startInd++;
                            }
                            else if (objProperties[i].PropertyType == typeof(sbyte))
                            {
                                // Reinterprets the raw byte as signed, so 0xFF becomes -1.
                                item.GetType().GetProperties().FirstOrDefault(x => x.Name == objProperties[i].Name).SetValue(item, ((sbyte)data[startInd]), null);
                                startInd++;
                            }
                            else if (objProperties[i].PropertyType == typeof(UInt16))
                            {
                                // Example: a byte property followed by a UInt16 at offset 0 reads
                                // data[0], then data[1..2], leaving startInd at 3.
                                item.GetType().GetProperties().FirstOrDefault(x => x.Name == objProperties[i].Name).SetValue(item, BitConverter.ToUInt16(data, startInd), null);
                                startInd += 2;
                            }
                            else if (objProperties[i].PropertyType == typeof(UInt32))
                            {
                                item.GetType().GetProperties().FirstOrDefault(x => x.Name == objProperties[i].Name).SetValue(item, BitConverter.ToUInt32(data, startInd), null);
                                startInd += 4;
                            }
                            else if (objProperties[i].PropertyType == typeof(Int16))
                            {
                                item.GetType().GetProperties().FirstOrDefault(x => x.Name == objProperties[i].Name).SetValue(item, BitConverter.ToInt16(data, startInd), null);
                                startInd += 2;
                            }
                            else if (objProperties[i].PropertyType == typeof(float))
                            {
                                // Reads four bytes as an IEEE 754 single-precision value.
                                item.GetType().GetProperties().FirstOrDefault(x => x.Name == objProperties[i].Name).SetValue(item, BitConverter.ToSingle(data, startInd), null);
                                startInd += 4;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return item;
        }

        /// <summary>
        /// Expands a 16-bit word into sixteen flags, bit 0 first.
        /// </summary>
        public static bool[] ConvertToBool(ushort value)
        {
            // Example: value 0x0005 sets flags[0] and flags[2] and clears the other fourteen.
            bool[] flags = new bool[16];
            for (int i = 0; i < flags.Length; i++)
            {
                flags[i] = (value & (1 << i)) != 0;
            }
            return flags;
        }

        /// <summary>
        /// Appends one line made of a timestamp, a tab and the text. If the file then exceeds 2048
        /// bytes it is deleted, after an optional copy, so the next write starts a new file.
        /// </summary>
        public static void WriteLogFile(string LogText)
        {
            try
             { 
                // Applies when LogPath is null or ends in a separator; in that case a file name is
                // derived and stored back into LogPath.
                if (LogPath == null || Path.GetFileName(LogPath)=="")
                {
                    // Frame 1 is the direct caller, so the file is named after the calling type's
                    // namespace; when reached through ClasstoSting that is this class's namespace.
                    string FileName = new StackTrace().GetFrame(1).GetMethod().ReflectedType.Namespace;
                    LogPath = Path.Combine(LogPath ?? Path.GetTempPath(), FileName + ".txt");
                }
                // Creates any missing folders; folders that already exist are left as they are.
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(LogPath)));
                
                File.AppendAllLines(LogPath, new List<string> { DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss") + "\t" + LogText });

                FileInfo fileInfo = new FileInfo(LogPath);
                // The size is checked after appending, so the line that crosses the limit is
                // deleted with the file unless it was copied first.
                if (fileInfo.Length > (2 * 1024))
                {
                    if (LogFileRetain)
                    {
                        string newFileName = Path.GetFileNameWithoutExtension(LogPath);
                        // The copy's name is the base name followed by a yyyyMMdd_HHmmss stamp;
                        // File.Copy throws if a file with that name already exists, which happens
                        // with two rollovers in the same second.
                        newFileName = newFileName + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".txt";
                        File.Copy(LogPath, Path.Combine(Path.GetDirectoryName(LogPath) ?? "", newFileName));
                    }
                    File.Delete(LogPath);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Builds a header line, then one line per value-type or string property with its name,
        /// value and type, a type-only line for any other property, and a footer. Any exception,
        /// such as a null item, a throwing getter or a failed log write, returns its message in
        /// place of the dump.
        /// </summary>
        public static string ClasstoSting(object item, bool SendToLogFile = false)
        {
            string result = string.Empty;
            try
            {
                // The header has no trailing newline; each following line starts with one.
                result = string.Format("Start || Object Type: {0}", item.GetType().Name, Environment.NewLine);
                var objProperties = item.GetType().GetProperties();
                for (int i = 0; i < objProperties.Length; i++)
                {
                    if (objProperties[i].PropertyType.IsValueType || objProperties[i].PropertyType == typeof(string))
                    {
                        var val = objProperties[i].GetValue(item, null);
                        result += string.Format("{3}Name: {0}, Value: {2} ({1})", objProperties[i].Name, objProperties[i].PropertyType, val == null ? "null" : val.ToString(), Environment.NewLine);
                    }
                    else
                    {
                        result += string.Format("{1}Object Type: {0})", objProperties[i].PropertyType, Environment.NewLine);
                    }
                }
                result += string.Format("{1}End || Object Type: {0}{1}{1}", item.GetType().Name, Environment.NewLine);
                if (SendToLogFile)
                {
                    WriteLogFile(result);
                }
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
            return result;
        }

    }
}
