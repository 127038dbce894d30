namespace CalraNia.GpsTrainer
{
	using System;
	using System.IO;
	using System.Net;

	/// <summary>
	/// Downloads one file over HTTP (through the system proxy) into a local path and reports the
	/// progress in percent.
	/// </summary>
	public class HttpDownloader
	{
		/// <summary>
		/// Receives the progress of the current download, 0 to 100.
		/// </summary>
		public delegate void DownloadProgressEventHandler(int percentComplete);

		/// <summary>
		/// Raised as the download advances, with 0 to 100 only.
		/// </summary>
		public event DownloadProgressEventHandler DownloadProgress;

		/// <summary>
		/// Downloads url into localPath. expectedLength is the size in bytes, or 0 when unknown (the
		/// response's length is used then); a download of another size throws.
		/// </summary>
		public void GetServerFile(string localPath, string url, long expectedLength)
		{
			// The callers build URLs with Path.Combine, which joins with '\' on Windows CE.
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url.Replace('\\', '/'));
			long received = 0;
			int lastPercent = -1;
			using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
			{
				long total = expectedLength > 0 ? expectedLength : response.ContentLength;
				byte[] buffer = new byte[8192];
				using (Stream input = response.GetResponseStream())
				using (FileStream output = new FileStream(localPath, FileMode.Create, FileAccess.Write))
				{
					OnDownloadProgress(0, ref lastPercent);
					int count;
					while ((count = input.Read(buffer, 0, buffer.Length)) > 0)
					{
						output.Write(buffer, 0, count);
						received += count;
						if (total > 0)
							OnDownloadProgress((int)Math.Min(100, received * 100 / total), ref lastPercent);
					}
				}
				if (total > 0 && received != total)
				{
					throw new IOException("Downloaded " + received + " of " + total + " bytes from " + url);
				}
			}
			OnDownloadProgress(100, ref lastPercent);
		}

		private void OnDownloadProgress(int percent, ref int lastPercent)
		{
			if (percent == lastPercent)
				return;
			lastPercent = percent;
			DownloadProgressEventHandler handler = DownloadProgress;
			if (handler != null)
				handler(percent);
		}
	}
}
