/*
 * Runs the client's startup refresh and holds static helpers for data files, the recommendation
 * feed and temporary fonts. Init fetches shared data, compares the local data and tag versions
 * with the server, may replace the whole font database, rebuilds the screening conditions and
 * recommendation lists, tries to log in from the cached user, then activates recent temporary
 * fonts. Results go into the shared FontPlusUser and Config singletons, which later calls read
 * back. Any failure is routed to ErrorClose instead of being thrown.
 */
namespace EvriVio.Client.ViewModel
{
	using EvriVio.Client.Entity;
	using EvriVio.Client.Service;
	using EvriVio.Client.UIInteraction;
	using EvriVio.FontLogic.Info;
	using EvriVio.FontLogic.Service;
	using EvriVio.FontLogic.Utils;
	using GalaSoft.MvvmLight;
	using GalaSoft.MvvmLight.Messaging;
	using Newtonsoft.Json;
	using Newtonsoft.Json.Linq;
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Diagnostics;
	using System.IO;
	using System.Linq;
	using System.Text;
	using System.Threading.Tasks;
	using static EvriVio.Client.Service.DataUpdateService;

	public class DataUpdateViewModel : ViewModelBase
	{
		public bool IsUpdateOver { get; set; } = false;
		private int _maxValue = 10;
		/// <summary>
		/// Called with the exception from Init when startup fails, so the owner can close or
		/// report.
		/// </summary>
		public Action<Exception> ErrorClose = null;
		public DataUpdateViewModel() { }

		/// <summary>
		/// Bound property; RaisePropertyChanged lets bound views see each new value.
		/// </summary>
		public int MaxValue
		{
			get
			{
				return _maxValue;
			}

			set
			{
				_maxValue = value;
				RaisePropertyChanged(() => MaxValue);
			}
		}

		/// <summary>
		/// Steps run in this order, and IsUpdateOver becomes true only when all three finish
		/// without an exception reaching here.
		/// </summary>
		public void Init()
		{
			try
			{
				GetInitializationData();

				//获取用户保存信息，查询是否已注销
				UserInitialization();

				ActiveFont();//激活字体

				IsUpdateOver = true;
			}
			catch (Exception ex)
			{
				// Network exceptions are not logged, but they still reach ErrorClose below.
				if (!ex.GetType().Equals(typeof(System.Net.WebException)))
				{
					LoggerHelper.WriteError(ex.ToString(), "初始化错误", "初始化", ErrorLevel.Critical);
				}
				ErrorClose?.Invoke(ex);
			}
			finally
			{
			}
		}

		/// <summary>
		/// Errors here are logged and swallowed, so a failed login never stops Init.
		/// </summary>
		public void UserInitialization()
		{
			try
			{
				//获取本地登录用户信息
				var userCache = FontLogic.Info.UserCache.GetUser();

				if (userCache == null) return;

				//用户已注销退出
				if (userCache.IsLoggedOut) return;

				//重新兼容账号密码加解密
				if (string.IsNullOrEmpty(userCache.LoingPassword))
				{
					userCache.LoginName = "";
				}
				else
				{
					userCache.LoginName = "";
					userCache.LoingPassword = "";
				}

				// Both branches above leave LoingPassword empty, so this call runs only when
				// AutoLogin is set, and it then receives empty name and password alongside the
				// cached Token.
				if (!string.IsNullOrEmpty(userCache.LoingPassword) || userCache.AutoLogin)
				{
					JsonRoot jRoot = LoginService.UserLogin(userCache.AutoLogin ? userCache.LoginName : "", userCache.AutoLogin ? userCache.LoingPassword : "", userCache.Token);
					if (jRoot.errcode == 0)
					{
						var userInfo = JsonConvert.DeserializeObject<LoginService.UserInfo>(jRoot.Data.ToString());
						FontPlusUser.GetInstance().GetUser(userInfo);
						// Re-saves the cache only after a successful login and only for entries
						// marked with the old encryption flag.
						if (userCache.IsOldAes)
						{
							FontLogic.Info.UserCache.SaveUserInfoToCache(userCache, true, false);
						}
					}
				}
			}
			catch (Exception ex)
			{
				if (!ex.Message.Contains("接口返回错误") && !ex.Message.Contains("接口连接错误")) LoggerHelper.WriteError(ex.ToString(), "用户登录错误", "用户登录", ErrorLevel.Critical);
				//不用把错误抛出
			}
		}

		/// <summary>
		/// An expire value of "1" asks for fresh conditions from the service; when the result is
		/// non-empty, its tag_version and body are stored in Config. An empty result or any other
		/// expire value falls back to the conditions already in Config.
		/// </summary>
		private string InitScreeningConditions(string expire)
		{
			string condition;
			if (expire == "1")
			{
				// 1-本地
				condition = DataUpdateService.GetScreeningConditions();
				if (!string.IsNullOrEmpty(condition))
				{
					Config.GetInstance().TagVersion = JObject.Parse(condition)["tag_version"].ToString();
					Config.GetInstance().ScreenConditions = condition;
				}
				else
					condition = Config.GetInstance().ScreenConditions;
			}
			else
				condition = Config.GetInstance().ScreenConditions; // 2-不采用本地的
			return condition;
		}

		private void GetInitializationData()
		{
			var condition = "";
			//获取公用信息数据并保存到FontPlusUser
			var initInfo = DataUpdateService.GetInitializationInfo();
			FontPlusUser.GetInstance().GetCommonData(initInfo);

			//获取数据库的版本号并和服务器版本对比
			try
			{
				// Any exception from this request, the database download or the conditions parsing
				// is caught below. It leaves condition empty so the cached conditions are used.
				var dataInfo = DataUpdateService.GetInitializationData(Config.GetInstance().DataVersion, Config.GetInstance().TagVersion, "");
				//1-本地有，2-本地无
				switch (dataInfo.data_expire)
				{
					case "1":
						break;

					case "2":
						// DataVersion advances only when the file was swapped in; a false result
						// (database file in use) keeps the old version, so the next run asks for
						// the full download again.
						if (UpdateDbFile(dataInfo.data_url, dataInfo.data_md5))
						{
							// 全量下载
							LoggerHelper.WriteBehavior(InfoBehavior.FullDownloadFontLib, "全量更新", Config.GetInstance().DataVersion);
							Config.GetInstance().DataVersion = dataInfo.data_version;
						}
						break;
				}
				//是否更新推荐位
				FontPlusUser.GetInstance().FeaturedFirstExpire = dataInfo.recommend_expire;
				FontPlusUser.GetInstance().FeaturedFirstDownloadUrl = dataInfo.recommend_url;

				condition = InitScreeningConditions(dataInfo.tag_expire);
			}
			catch (Exception ex)
			{
				if (!ex.GetType().Equals(typeof(System.Net.WebException)) && !ex.Message.Contains("接口返回错误") && !ex.Message.Contains("接口连接错误")) LoggerHelper.WriteError(ex.ToString(), "初始化接口出错", "初始化", ErrorLevel.Critical);
			}

			// Falls back to the cached conditions whenever the server path failed or returned
			// nothing.
			if (!string.IsNullOrEmpty(condition))
				FontPlusUser.GetInstance().Condition = JsonConvert.DeserializeObject<ScreeningCondition>(condition);
			else
				FontPlusUser.GetInstance().Condition = JsonConvert.DeserializeObject<ScreeningCondition>(Config.GetInstance().ScreenConditions);

			// Passes false so no refresh message is sent while startup is still running.
			GetFeaturedFirstData(false);
		}

		/// <summary>
		/// Returns true only when a feed with a new version was applied. It returns false when the
		/// version is unchanged or any step failed.
		/// </summary>
		public static bool GetFeaturedFirstData(bool changeUI = true)
		{
			try
			{
				if (string.IsNullOrEmpty(FontPlusUser.GetInstance().FeaturedFirstDownloadUrl)) throw new Exception("推荐位地址为空");

				var ms = new MemoryStream();
				try
				{
					// Up to three attempts follow: the original address, then the same address
					// over http, then the same path on a second host. Each later attempt runs only
					// if the one before threw.
					ms = HttpUtils.HttpDownloadToMemoryStreamWithRetry(FontPlusUser.GetInstance().FeaturedFirstDownloadUrl);
				}
				catch (Exception ex)
				{
					try
					{
						ms = HttpUtils.HttpDownloadToMemoryStreamWithRetry(FontPlusUser.GetInstance().FeaturedFirstDownloadUrl.Replace("https", "http"));
						LoggerHelper.WriteError("第二次成功," + ex.ToString(), "更新推荐位测验", "主程序", ErrorLevel.Minor);
					}
					catch (Exception exc_2)
					{
						//增加第三次访问使用阿里oss
						ms = HttpUtils.HttpDownloadToMemoryStreamWithRetry(FontPlusUser.GetInstance().FeaturedFirstDownloadUrl.Replace("https://cdn1.fontplus.example", "https://backup1.fontplus.example"));
						LoggerHelper.WriteError("第三次成功" + ex.ToString() + "\r\n" + exc_2.ToString(), "更新推荐位测验", "主程序", ErrorLevel.Minor);
					}
				}
				StreamReader sr = new StreamReader(ms, Encoding.UTF8);
				var js = sr.ReadToEnd();

				var rootObj = JObject.Parse(js);
				var newVersion = rootObj["version"].ToString();

				// An unchanged version skips the rebuild entirely, so the lists are not cleared
				// and no message is sent.
				if (newVersion != FontPlusUser.GetInstance().FeaturedFirstVersion)
				{
					// Cleared first so that the IDs below come only from this feed version.
					FontPlusUser.GetInstance().RecommendFontIdList.Clear();

					var list = JsonConvert.DeserializeObject<List<ScreeningKeyValuePair>>(rootObj["data"].ToString());
					list.ForEach(con => {
						// 拼字体id集合
						var strs = con.recommend_font.Split(',');
						foreach (var str in strs)
						{
							var i = 0;
							if (Int32.TryParse(str, out i)) // 尝试转换为数字
							{
								if (!FontPlusUser.GetInstance().RecommendFontIdList.Contains(i))
									FontPlusUser.GetInstance().RecommendFontIdList.Add(i); // 添加推荐字体的ID
							}
						}

						// 修改相应推荐标签的推荐-2019-08-27 后台要求移动端：标签不固定、类别固定；pc标签固定、类别不固定
						var modifyCon = FontPlusUser.GetInstance().Condition.TabList.FirstOrDefault(t => t.tagid == con.tagid);
						if (modifyCon != null)
						{
							modifyCon.recommend = con.recommend;
							modifyCon.webActiveStartIndex = con.webActiveStartIndex; //增加活动字体
						}
					});

					// Subscribers get the raw feed list under the RefreshFeaturedFirst token.
					if (changeUI) Messenger.Default.Send(list, MessageToken.RefreshFeaturedFirst);

					// Stored only after the lists are rebuilt, so a failure part-way leaves the
					// old version and the next call retries.
					FontPlusUser.GetInstance().FeaturedFirstVersion = newVersion;
					LoggerHelper.WriteBehavior(InfoBehavior.FeaturedFirstUpdate, "更新推荐位", "", "", "");
					return true;
				}
			}
			catch (Exception ex)
			{
				if (!ex.GetType().Equals(typeof(System.Net.WebException))) LoggerHelper.WriteError(ex.ToString(), "更新推荐位出错", "主程序");
			}
			return false;
		}

		//全量更新
		public static bool UpdateDbFile(string dataUrl, string md5Check)
		{
			// Downloads a zip, checks its MD5 against md5Check by exact string comparison, and
			// extracts it. The result must be a .sqlite file, which is then moved onto
			// fonts.sqlite in the application folder. It throws on a hash mismatch or wrong
			// extension. It returns false without replacing anything when the existing database is
			// in use.
			string localUrl = Path.Combine(LocalTemp.GetDataPath(), "rentetro.zip");

			//下载数据库文件
			HttpUtils.HttpDownload(dataUrl, localUrl, FontPlusUser.GetInstance().WebStaticResourcesUrl);

			//下载成功，md5校验
			string md5 = ValnoNix.GetMD5HashFromFile(localUrl);
			if (md5 == md5Check)
			{
				var dbFileName = ValnoNix.ExtractZipFileWithoutPassword(localUrl);
				if (Path.GetExtension(dbFileName) != ".sqlite")
					throw new Exception("全量更新文件格式错误");

				if (File.Exists(Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, @"fonts.sqlite")))
				{
					//复制数据库文件并拷贝覆盖（可能正在使用中）
					if (!LocalTemp.IsFileInUse(Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, @"fonts.sqlite")))
					{
						// The old file is deleted first because File.Move fails when the target
						// already exists.
						File.Delete(Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, @"fonts.sqlite"));
						File.Move(dbFileName, Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, @"fonts.sqlite"));
						return true;
					}
					else
						return false;
				}
				else
				{
					File.Move(dbFileName, Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, @"fonts.sqlite"));
					return true;
				}
			}
			else
			{
				//下载数据出错
				throw new Exception("下载Db文件校验错误");
			}
		}

		internal static void UpdateData(DataInfo dataInfo)
		{
			// Incremental path: the zip must hold a .txt file of JSON rows. These are read as a
			// DataTable and applied to the local database, and then DataVersion is advanced. A
			// hash mismatch or wrong extension throws before the version changes.
			string localUrl = Path.Combine(LocalTemp.GetDataPath(), Path.GetFileName(dataInfo.data_url));

			//下载数据文件
			HttpUtils.HttpDownload(dataInfo.data_url, localUrl, FontPlusUser.GetInstance().WebStaticResourcesUrl);

			//下载成功，md5校验
			string md5 = ValnoNix.GetMD5HashFromFile(localUrl);
			if (md5 == dataInfo.data_md5)
			{
				var jsonFileURL = ValnoNix.ExtractZipFileWithoutPassword(localUrl);
				if (Path.GetExtension(jsonFileURL) != ".txt" && Path.GetExtension(jsonFileURL) != ".TXT")
					throw new Exception("增量更新文件格式错误");
				//读取json文件
				string fileContent = File.ReadAllText(jsonFileURL);
				//反序列化
				var table = JsonConvert.DeserializeObject<DataTable>(fileContent);
				//更新数据库
				int result = LocalDB.UpdateData(table);
				//保存最新版本
				Config.GetInstance().DataVersion = dataInfo.data_version;

				// Only the extracted text file is removed; the downloaded zip remains in the data
				// folder.
				File.Delete(jsonFileURL);
			}
			else
			{
				//下载数据出错
				throw new Exception("下载Db文件校验错误");
			}
		}

		private static string GetTempPath(string filename)
		{
			// CreateDirectory also returns the folder when it already exists, so this never fails
			// on a second call.
			DirectoryInfo updateDir = Directory.CreateDirectory(System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Update"));
			return System.IO.Path.Combine(updateDir.FullName, filename);
		}

		private static void MoveFileByShell(string filefrom, string fileto)
		{
			// Quote characters are stripped from both paths so each can be wrapped in quotes as a
			// single argument.
			var arguments = "\"" + filefrom.Replace("\"", "") + "\" \"" + fileto.Replace("\"", "") + "\"";

			ProcessStartInfo pi = new ProcessStartInfo();
			pi.FileName = "replace.exe";    //是用哪个dos命令或其他程序，不一定是dos命令
			pi.Arguments = arguments;
			pi.RedirectStandardInput = true;//用不用重定义Input
			pi.RedirectStandardOutput = true;//返回值用不用重定义Ouput
			pi.RedirectStandardError = true;//错误信息用不用重定义Error
			pi.UseShellExecute = false;
			pi.CreateNoWindow = true;
			using (Process proc = Process.Start(pi))
			{
				//使用参数开始一个系统进程，如果进程已经启动了一个实例，并且只有一个实例，则只使用现有的实例。
				if (proc != null)
				{
					// Input is closed at once so the child process cannot wait on it.
					proc.StandardInput.Close();

					proc.WaitForExit();
					proc.Close();
				}
			}
		}

		/// <summary>
		/// Moves a downloaded file from the Update folder to the application folder, falling back
		/// to the external process when the direct move fails. True means only that the temporary
		/// file was found: errors from both move attempts are swallowed.
		/// </summary>
		public static bool MoveFile(string filename)
		{
			var tempFileFullFath = GetTempPath(filename);
			if (File.Exists(tempFileFullFath)) //成功下载更新文件到当前文件夹
			{
				var toFileFullPath = System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, filename);
				try
				{
					System.IO.File.Delete(toFileFullPath);
					System.IO.File.Move(tempFileFullFath, toFileFullPath);
				}
				catch
				{
					try
					{
						MoveFileByShell(tempFileFullFath, toFileFullPath);
					}
					catch
					{
					}
				}
				return true;
			}
			return false;
		}

		private void OldTTFFontTransfer()
		{
			//转化用户目录下已经下载的字体文件
			var userRootPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
			// This only runs when a "LanvaVex" folder exists under Documents. CreateDirectory
			// below also creates missing subfolders.
			if (!Directory.Exists(Path.Combine(userRootPath, "LanvaVex"))) return;
			//转化已安装的字体
			DirectoryInfo dirInfo = Directory.CreateDirectory(Path.Combine(userRootPath, "LanvaVex", "downft", "used"));
			// Font files already present in the font folder are skipped, and copy errors are
			// ignored per file, so one locked file does not stop the rest.
			FileSystemInfo[] installedFileInfos = dirInfo.GetFileSystemInfos("*.TTF");
			var fontPath = LocalTemp.GetFontPath();
			foreach (var installedInfo in installedFileInfos)
			{
				if (File.Exists(Path.Combine(fontPath, installedInfo.Name)))
				{
					continue;
				}
				try
				{
					File.Copy(installedInfo.FullName, Path.Combine(fontPath, installedInfo.Name), true);
				}
				catch
				{
				}
			}
			//转化旧版起已下载的字体
			dirInfo = Directory.CreateDirectory(Path.Combine(userRootPath, "LanvaVex", "downft"));
			FileSystemInfo[] fileInfos = dirInfo.GetFileSystemInfos("*.zip");
			// Each zip is extracted; one that fails to extract is deleted so later runs do not
			// retry it.
			for (int i = fileInfos.Count() - 1; i >= 0; i--)
			{
				try
				{
					string FileName = ValnoNix.ExtractZipFile(fileInfos[i].FullName, "", "");
				}
				catch
				{
					try
					{
						if (File.Exists(fileInfos[i].FullName))
							File.Delete(fileInfos[i].FullName);
					}
					catch
					{
					}
				}
			}
		}

		private void ModifyUpdateProgram()
		{
			try
			{
				// Shortcuts are created only while StartupName differs from the updater; recording
				// it afterwards makes this a one-time step.
				if (string.IsNullOrEmpty(Config.GetInstance().StartupName) || Config.GetInstance().StartupName != @"EvriVio.Update.exe")
				{
					ValnoNix.CreateShortcutOnDesktop("字加", System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, @"EvriVio.Update.exe"), "字加", null, System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, @"EvriVio.Update.exe") + ",0");
					ValnoNix.CreateShortCutOnStartMenu("字加", System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, @"EvriVio.Update.exe"), "字加", null, System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, @"EvriVio.Update.exe") + ",0");
					Config.GetInstance().StartupName = @"EvriVio.Update.exe";
				}
			}
			catch (Exception ex)
			{
				LoggerHelper.WriteError(ex.ToString(), "创建快捷方式错误", "初始化");
			}
		}

		/// <summary>
		/// Activates up to 50 files from the temporary font folder whose creation month number
		/// equals today's month, newest first. A file must still exist and parse with at least one
		/// property, a font name and a PostScript name. Their names are kept in
		/// TempFontFileNameList so UnActiveAllFont can later undo the activation.
		/// </summary>
		public static void ActiveFont()
		{
			try
			{
				DirectoryInfo dirInfo = new DirectoryInfo(LocalTemp.GetLocalTempPath());
				//显示本月创建的文件，加速加载字体的速度
				List<FileInfo> fileList = dirInfo.GetFiles().Where(f => f.CreationTime.Month == DateTime.Today.Month).OrderByDescending(f1 => f1.CreationTime).Take(50).ToList();
				//激活字体
				List<string> fileFullName = new List<string>();

				foreach (FileInfo file in fileList)
				{
					try
					{
						//文件可能在监听过程中已经被移除
						file.Refresh();
						// Files removed since the listing are skipped; errors while refreshing are
						// ignored and parsing goes ahead.
						if (!file.Exists)
						{
							continue;
						}
					}
					catch
					{
					}
					TTFParser ttfParser = new TTFParser();
					ttfParser.Parse(file);
					if (ttfParser != null && ttfParser.FontProperties.Count > 0 &&
						!string.IsNullOrWhiteSpace(ttfParser.FontName) && !string.IsNullOrWhiteSpace(ttfParser.PostscriptName))
					{
						fileFullName.Add(file.FullName);
						FontPlusUser.GetInstance().TempFontFileNameList.Add(file.Name);
					}
				}

				FontReplacer.ActiveFont(fileFullName);
			}
			catch (Exception ex)
			{
				LoggerHelper.WriteError(ex.ToString(), "激活免安装字体错误", "初始化");
			}
		}

		/// <summary>
		/// Unlike ActiveFont, takes every file with no date, count or name checks, and has no try,
		/// so any parse or activation error reaches the caller.
		/// </summary>
		public static void ActiveAllFont()
		{
			DirectoryInfo dirInfo = new DirectoryInfo(LocalTemp.GetLocalTempPath());
			List<FileInfo> fileList = dirInfo.GetFiles().ToList();
			//激活字体
			List<string> fileFullName = new List<string>();
			foreach (FileInfo file in fileList)
			{
				TTFParser ttfParser = new TTFParser();
				ttfParser.Parse(file);
				if (ttfParser.FontProperties.Count > 0)
				{
					fileFullName.Add(file.FullName);
					FontPlusUser.GetInstance().TempFontFileNameList.Add(file.Name);
				}
			}
			FontReplacer.ActiveFont(fileFullName);
		}

		/// <summary>
		/// Returns at once when nothing was activated. Otherwise the paths are rebuilt from the
		/// stored names, and the fonts are deactivated on a background task, so the caller does not
		/// wait. The name list is cleared only if deactivation did not throw.
		/// </summary>
		public static void UnActiveAllFont()
		{
			if (FontPlusUser.GetInstance().TempFontFileNameList.Count == 0) return;
			List<string> filefullPathList = new List<string>();
			Task.Factory.StartNew(() => {
				try
				{
					foreach (string fileName in FontPlusUser.GetInstance().TempFontFileNameList)
					{
						filefullPathList.Add(Path.Combine(LocalTemp.GetLocalTempPath(), fileName));
					}
					FontReplacer.UnActiveFont(filefullPathList);
					FontPlusUser.GetInstance().TempFontFileNameList.Clear();
				}
				catch
				{
				}
			});
		}

	}
}
