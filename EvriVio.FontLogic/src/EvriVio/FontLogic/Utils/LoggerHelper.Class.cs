/*
 * Writes and reads the XML log files supplied by LogFile, one file per LogType. The writers build
 * a Log entry, serialize it and append it to the file's root on a background task, and SaveXml
 * prunes and retries the save. Error writes also send a BugToWeb report to
 * Service.Proxy.BugFeedback on the thread pool. The readers deserialize the whole file into a
 * LogRoot and then filter its list in memory by time range, behavior, or both. Most failures while
 * writing are caught and ignored.
 */
using EvriVio.GeneralTools.StaticMethod;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace EvriVio.FontLogic.Utils
{
	/// <summary>
	/// 日志帮助类
	/// </summary>
    public class LoggerHelper
    {
		/// <summary>
		/// 错误日志类型
		/// </summary>
		/// <param name="errorMsg"></param>
		/// <param name="error_tag"></param>
		/// <param name="module"></param>
		/// <param name="errorLevel"></param>
		/// <param name="userToken"></param>
		/// <param name="request_content"></param>
        public static void WriteError(string errorMsg, string error_tag, string module, ErrorLevel errorLevel = ErrorLevel.Warn, string userToken = "", string request_content = "")
        {
            // The stored message goes through SecurityElement.Escape, which turns <, >, &, quote
            // and apostrophe into XML entities; the report sent to the server keeps the raw
            // errorMsg.
            Log log = new Log()
            {
                Message = SecurityElement.Escape(errorMsg)
            };
            try
            {
                // Add returns as soon as its task is started, so this catch covers only
                // GetLogFilePath (creating the folder or file); errors during the append happen on
                // the task.
                LoggerHelper.Add<Log>(log, LogFile.GetLogFilePath(LogType.Error));
            }
            catch
            {
            }
            BugToWeb bugToWeb = new BugToWeb(userToken, errorMsg, error_tag, module, errorLevel, request_content, "", "", "");
            // The report is sent on a pool thread so the caller does not wait for the network;
            // nothing here checks its outcome.
            WaitCallback callBack = (object w) => Service.Proxy.BugFeedback(bugToWeb);
            ThreadPool.QueueUserWorkItem(callBack);
        }
		/// <summary>
		/// 错误日志，不分模块
		/// </summary>
        public static void WriteError(string errorMsg, string error_tag)
        {
            // Uses an empty module, Error level, and an empty token and request content.
            WriteError(errorMsg, error_tag, "", ErrorLevel.Error);
        }
		/// <summary>
		/// 行为日志
		/// </summary>
		/// <param name="behavior"></param>
		/// <param name="msg"></param>
		/// <param name="tag1"></param>
		/// <param name="tag2"></param>
		/// <param name="tag3"></param>
        public static void WriteBehavior(InfoBehavior behavior, string msg, string tag1 = "", string tag2 = "", string tag3 = "")
        {
            Log log = new Log()
            {
                Behavior = behavior,
                Message = msg,
                Parameter1 = tag1,
                Parameter2 = tag2,
                Parameter3 = tag3
            };
            try
            {
                LoggerHelper.Add<Log>(log, LogFile.GetLogFilePath(LogType.Behavior));
            }
            catch
            {
            }
        }
        /// <summary>
        /// 清理日志
        /// </summary>
        /// <param name="xDoc"></param>
        /// <param name="path"></param>
        private static void Clear(XDocument xDoc, string path)
        {
        }
		/// <summary>
		/// 保存文件
		/// </summary>
		/// <param name="doc"></param>
		/// <param name="filePath"></param>
		/// <param name="retryTimes"></param>
        private static void SaveXml(XDocument doc, string filePath, int retryTimes = 5)
        {
            try
            {
                // Pruning starts only above 10000 entries and removes each entry whose Time is
                // earlier than now. Time is stamped when a Log is created, so nearly every stored
                // entry qualifies. An unparsable Time throws out of the query, and the catch
                // leaves the document unpruned.
                if (doc.Root.Elements().Count<XElement>() > 10000)
                {
                    IEnumerable<XElement> deleteN = from n in doc.Descendants("Time")
                                                    where System.Convert.ToDateTime(n.Value) < System.DateTime.Now
                                                    select n.Parent;
                    if (deleteN.Count<XElement>() > 0)
                    {
                        deleteN.Remove();
                    }
                }
            }
            catch
            {
            }
            try
            {
                // A failed save waits 500 ms and recurses with one fewer retry. The default of 5
                // allows six attempts in total, after which the entry is dropped silently.
                doc.Save(filePath);
            }
            catch
            {
                if (retryTimes > 0)
                {
                    Thread.Sleep(500);
                    LoggerHelper.SaveXml(doc, filePath, retryTimes - 1);
                }
                else
                    return;
            }
        }
        private static void Add<T>(T t, string filePath)
        {
            // Each entry reloads, appends to and rewrites the whole file on a Task that the caller
            // does not await. XmlUtil's serialized text is parsed back into an XElement under the
            // root.
            Task.Factory.StartNew(delegate
            {
                string serializerXml = XmlUtil.Serializer(typeof(T), t);
                XDocument xDoc = XDocument.Load(filePath);
                XElement node = XElement.Parse(serializerXml);
                xDoc.Root.Add(node);
                LoggerHelper.SaveXml(xDoc, filePath, 5);
            });
        }
        /// <summary>
        /// 删除日志
        /// </summary>
        /// <param name="behavior"></param>
        public static void Delete(InfoBehavior behavior)
        {
            try
            {
                Task.Factory.StartNew(delegate
                {
                    string filePath = LogFile.GetLogFilePath(LogType.Behavior);
                    XDocument doc1 = XDocument.Load(filePath);
                    // Selects the parent Log element of each Behavior whose text equals the enum
                    // name, and saves only when at least one matches; the outer catch covers
                    // scheduling, not the task's work.
                    IEnumerable<XElement> deleteNodes = from n in doc1.Descendants("Behavior")
                                                        where n.Value == behavior.ToString()
                                                        select n.Parent;
                    if (deleteNodes.Count<XElement>() > 0)
                    {
                        deleteNodes.Remove<XElement>();
                        LoggerHelper.SaveXml(doc1, filePath, 5);
                    }
                });
            }
            catch (Exception ex)
            {
                LoggerHelper.WriteError(ex.ToString(), "本地日志删除错误", "本地日志", ErrorLevel.Error, "", "");
            }
        }
        public static List<Log> Read(LogType type)
        {
            string logPath = LogFile.GetLogFilePath(type);
            // FileShare.ReadWrite lets other handles read and write the file while it is being
            // deserialized.
            using (FileStream fs = new FileStream(logPath, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite))
            {
                try
                {
                    LogRoot logRoot = XmlUtil.Deserialize(typeof(LogRoot), fs) as LogRoot;
                    fs.Close();
                    fs.Dispose();
                    return logRoot.Logs;
                }
                catch (Exception ex)
                {
                    fs.Close();
                    fs.Dispose();
                    // On any failure, including a null cast result, the file is deleted after the
                    // stream closes. The next GetLogFilePath call recreates it empty, and the
                    // failure is logged to the Error file.
                    File.Delete(logPath);

                    LoggerHelper.WriteError("日志记录出现错误" + ex.ToString(), "本地日志错误", "任务日志", ErrorLevel.Warn, "", "");

                    return new List<Log>();
                }

            }
        }
        /// <summary>
        /// 读取日志
        /// </summary>
        /// <param name="type"></param>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <returns></returns>
        public static List<Log> Read(LogType type, DateTime start, DateTime end)
        {
            List<Log> logList = LoggerHelper.Read(type);
            // Both bounds are inclusive and compare Time parsed with Convert.ToDateTime; results
            // keep file order, whereas the behavior overloads sort newest first.
            IEnumerable<Log> logs = from d in logList
                                    where Convert.ToDateTime(d.Time) >= start && Convert.ToDateTime(d.Time) <= end
                                    select d;
            if (logs.Count<Log>() > 0)
            {
                return logs.ToList<Log>();
            }
            return new List<Log>();
        }
        /// <summary>
        /// 读取日志
        /// </summary>
        /// <param name="type"></param>
        /// <param name="behavior"></param>
        /// <returns></returns>
        public static List<Log> Read(LogType type, InfoBehavior behavior)
        {
            List<Log> logList = LoggerHelper.Read(type);
            // Entries are sorted newest first by their parsed Time string.
            IOrderedEnumerable<Log> logs = from d in logList
                                           where d.Behavior == behavior
                                           orderby Convert.ToDateTime(d.Time) descending
                                           select d;
            if (logs.Count<Log>() > 0)
            {
                return logs.ToList<Log>();
            }
            return new List<Log>();

        }
        /// <summary>
        /// 读取日志
        /// </summary>
        /// <param name="type"></param>
        /// <param name="behavior"></param>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <returns></returns>
        public static List<Log> Read(LogType type, InfoBehavior behavior, DateTime start, DateTime end)
        {
            List<Log> logList = LoggerHelper.Read(type);
            IOrderedEnumerable<Log> logs = from d in logList
                                           where d.Behavior == behavior && Convert.ToDateTime(d.Time) >= start && Convert.ToDateTime(d.Time) <= end
                                           orderby Convert.ToDateTime(d.Time) descending
                                           select d;
            if (logs.Count<Log>() > 0)
            {
                return logs.ToList<Log>();
            }
            return new List<Log>();
        }
    }
}
