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
		date_prev = DateTime.Now;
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
			utils.Dispose();
		}
	}

	public void Add(String entry)
	{
		if (enabled)
		{
			lock (this)
			{
				DateTime dateTime = DateTime.Now;
				// Rolls over when the day-of-year differs from the last open or no stream exists;
				// the new name is the date as yyyy_MM_dd, then " - ", then the basic name, with a
				// .log extension.
				if (dateTime.DayOfYear != date_prev.DayOfYear || file_stream == null)
				{
					filename_with_date_prefix = dateTime.ToString("yyyy_MM_dd - ") + filename_basic;
					if (file_stream != null)
					{
						file_stream.Close();
					}
					file_stream = utils.File_Text_CreateStreamWriter(Logs_Path_Get(), filename_with_date_prefix, "log", true);
					// AutoFlush together with the explicit Flush puts each line on disk as it is
					// written.
					file_stream.AutoFlush = true;
					date_prev = dateTime;
				}
				if (file_stream != null)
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
			if (file_stream != null)
			{
				file_stream.Flush();
				file_stream.Close();
				file_stream.Dispose();
				// Clearing the field lets the next Add open a fresh stream.
				file_stream = null;
			}
		}
	}

	public void DeleteAllFiles()
	{
		if (Directory.Exists(Logs_Path_Get()))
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
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, "Unable to delete all log files. Access denied to one or more files", MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}
		}
	}

	public String Logs_Path_Get()
	{
		string path = System.Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) + "\\" + "Priledor\\PF1_FUD\\";
		return path + "DebugLogs\\";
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
