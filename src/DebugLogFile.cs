/*
 * Appends timestamped lines to a per-day log file in a DebugLogs folder under the user's profile.
 * The file is opened lazily on the first Add, and a new dated file replaces it when the day
 * changes. Add locks the instance, so several threads can log through one object; when logging is
 * disabled, nothing is opened or written. CloseLogFile and Dispose release the stream, and a later
 * Add reopens it.
 */
using System;
using System.Data.Common;
using System.IO;
using System.Windows.Forms;

public class DebugLogFile : IDisposable
{
	private Utils utils;

	private String filename_basic;

	private String filename_with_date_prefix;

	private bool enabled;

	private StreamWriter file_stream;

	private DateTime date_prev;

	public DebugLogFile(String filename, bool enabled)
	{
		utils = new Utils();
		this.enabled = enabled;
		filename_basic = filename;
		file_stream = null;
		DateTime dateTime = DateTime.Now;
		date_prev = dateTime;
		// These banner lines also open the first file, because file_stream is still null; when
		// logging is disabled they are dropped.
		Add("---------------------------------------------");
		Add("LOG INSTANCE STARTED");
		Add("---------------------------------------------");
	}

	private void DisposeManaged()
	{
		CloseLogFile();
		if (utils != null)
		{
			((IDisposable)utils).Dispose();
		}
	}

	public void Add(String entry)
	{
		bool flag = true;
		String text = null;
		if (enabled == flag)
		{
			lock (this)
			{
				DateTime dateTime = DateTime.Now;
				// Rolls over when the day-of-year differs from the last open or no stream exists;
				// the new name is the date as yyyy_MM_dd, then " - ", then the basic name, with a
				// .log extension.
				bool flag4 = dateTime.DayOfYear != date_prev.DayOfYear || file_stream == null;
				if (flag4)
				{
					text = Logs_Path_Get();
					String text6 = filename_basic;
					String text7 = dateTime.ToString("yyyy_MM_dd - ");
					filename_with_date_prefix = text7 + text6;
					bool flag5 = file_stream != null;
					if (flag5)
					{
						file_stream.Close();
					}
					file_stream = utils.File_Text_CreateStreamWriter(text, filename_with_date_prefix, "log", true);
					// AutoFlush together with the explicit Flush puts each line on disk as it is
					// written.
					file_stream.AutoFlush = true;
					date_prev = dateTime;
				}
				bool flag6 = file_stream != null;
				if (flag6)
				{
					// Each line is prefixed with the local time, e.g. an entry written at 14:05:09
					// reads "14:05:09 - entry".
					file_stream.WriteLine(dateTime.ToString("HH:mm:ss - ") + entry);
					file_stream.Flush();
				}
			}
		}
	}

	public void CloseLogFile()
	{
		// Takes the lock Add holds, so a close never runs in the middle of a write.
		lock (this)
		{
			bool flag = file_stream != null;
			if (flag)
			{
				file_stream.Flush();
				file_stream.Close();
				StreamWriter streamWriter = file_stream;
				if (streamWriter != null)
				{
					streamWriter.Dispose();
				}
				// Clearing the field lets the next Add open a fresh stream.
				file_stream = null;
			}
		}
	}

	public void DeleteAllFiles()
	{
		bool flag = true;
		Exception ex = null;
		bool flag2 = Directory.Exists(Logs_Path_Get()) == flag;
		if (flag2)
		{
			// Today's open file is closed first, so it can be deleted and the next Add starts a
			// new one.
			CloseLogFile();
			try
			{
				// Deletes the whole log folder and everything in it; any failure is shown in a
				// message box instead of being thrown.
				Directory.Delete(Logs_Path_Get(), true);
			}
			catch (Exception exception)
			{
				ex = exception;
				String text2 = "Unable to delete all log files. Access denied to one or more files";
				MessageBox.Show(ex.Message, text2, MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}
		}
	}

	public String Logs_Path_Get()
	{
		string path = System.Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) + "\\" + "Priledor\\PF1_FUD\\";
		String path2 = path;
		String path3 = "DebugLogs\\";
		String result = path2 + path3;
		return result;
	}

	public String Logs_Filename_Get()
	{
		// Null until Add has opened a file.
		return filename_with_date_prefix;
	}

	protected virtual void Dispose(bool disposing)
	{
		if (disposing)
		{
			DisposeManaged();
		}
	}

	public void Dispose()
	{
		Dispose(true);
		GC.SuppressFinalize(this);
	}
}
