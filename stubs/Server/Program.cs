// Stand-in for the program's servers that cannot be had: the SOAP web service at
// http://routecoach.example/webservice.asmx (GetUserStatus,
// GetAudioFileInfo), the update downloads at http://downloads.example/Download and the course sound
// clips at http://www.audio-files.example/CourseProfiles. It listens on 127.0.0.1 and is reached as
// the HTTP proxy (http_proxy), so it takes absolute-URI request lines and ignores the host name.
namespace GpsTrainerServer
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Net;
	using System.Net.Sockets;
	using System.Security;
	using System.Text;
	using System.Threading;
	using System.Xml;

	/// <summary>
	/// Serves the data folder: GET /path returns the file data/path (Download/ holds the update
	/// manifest and files, CourseProfiles/ the clips); POST /webservice.asmx answers SOAP 1.1.
	/// </summary>
	static class Program
	{
		const string ServiceNamespace = "http://routecoach.example/";
		static string dataFolder;

		/// <summary>
		/// Arguments: [port [data folder]]; else GPSTRAINER_SERVER_PORT and GPSTRAINER_SERVER_DATA;
		/// else 8088 and the www folder beside this project.
		/// </summary>
		static void Main(string[] args)
		{
			string port = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("GPSTRAINER_SERVER_PORT");
			dataFolder = args.Length > 1 ? args[1] : Environment.GetEnvironmentVariable("GPSTRAINER_SERVER_DATA");
			if (string.IsNullOrEmpty(dataFolder))
				dataFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../www");
			dataFolder = Path.GetFullPath(dataFolder);
			TcpListener listener = new TcpListener(IPAddress.Loopback, string.IsNullOrEmpty(port) ? 8088 : int.Parse(port));
			listener.Start();
			Console.WriteLine("Listening on http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/ serving " + dataFolder);
			while (true)
			{
				TcpClient client = listener.AcceptTcpClient();
				ThreadPool.QueueUserWorkItem(delegate { Serve(client); });
			}
		}

		/// <summary>
		/// Reads one request from the connection, answers it and closes the connection.
		/// </summary>
		static void Serve(TcpClient client)
		{
			using (client)
			using (NetworkStream stream = client.GetStream())
			{
				try
				{
					string[] requestLine = ReadLine(stream).Split(' ');
					Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
					string line;
					while ((line = ReadLine(stream)).Length > 0)
					{
						int colon = line.IndexOf(':');
						if (colon > 0)
							headers[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
					}
					string target = requestLine.Length > 1 ? requestLine[1] : "/";
					// A proxy request names the whole URL; only its path matters here.
					string path = Uri.UnescapeDataString(target.StartsWith("/") ? target.Split('?')[0] : new Uri(target).AbsolutePath);
					string text;
					if (requestLine[0] == "POST" && path.EndsWith("/webservice.asmx", StringComparison.OrdinalIgnoreCase))
					{
						string expect;
						if (headers.TryGetValue("Expect", out expect) && expect.ToLowerInvariant() == "100-continue")
							Write(stream, Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n"));
						string length;
						byte[] body = new byte[headers.TryGetValue("Content-Length", out length) ? int.Parse(length) : 0];
						for (int read = 0, n; read < body.Length; read += n)
							if ((n = stream.Read(body, read, body.Length - read)) == 0)
								throw new IOException("Request body cut short");
						string action;
						int status = Soap(body, out action, out text);
						Console.WriteLine("POST " + target + " " + action + " " + status);
						Respond(stream, status, "text/xml; charset=utf-8", Encoding.UTF8.GetBytes(text));
						return;
					}
					string file = Path.GetFullPath(Path.Combine(dataFolder, path.TrimStart('/')));
					bool found = requestLine[0] == "GET" && file.StartsWith(dataFolder + Path.DirectorySeparatorChar) && File.Exists(file);
					Console.WriteLine(requestLine[0] + " " + target + " " + (found ? 200 : 404));
					if (found)
						Respond(stream, 200, file.EndsWith(".xml") ? "text/xml" : "application/octet-stream", File.ReadAllBytes(file));
					else
						Respond(stream, 404, "text/plain", Encoding.ASCII.GetBytes("Not found: " + path));
				}
				catch (Exception e)
				{
					Console.WriteLine("Error: " + e.Message);
				}
			}
		}

		/// <summary>
		/// Answers one SOAP 1.1 document/literal wrapped request; returns the HTTP status and the
		/// response envelope.
		/// </summary>
		static int Soap(byte[] body, out string action, out string response)
		{
			XmlDocument request = new XmlDocument();
			request.LoadXml(Encoding.UTF8.GetString(body));
			XmlNamespaceManager ns = new XmlNamespaceManager(request.NameTable);
			ns.AddNamespace("soap", "http://schemas.xmlsoap.org/soap/envelope/");
			ns.AddNamespace("s", ServiceNamespace);
			XmlElement call = (XmlElement)request.SelectSingleNode("/soap:Envelope/soap:Body/*", ns);
			action = call == null ? "" : call.LocalName;
			XmlNode login = call == null ? null : call.SelectSingleNode("s:login", ns);
			string result;
			if (login != null && action == "GetUserStatus")
			{
				// The account (licence) check: no account is ever active here.
				result = "<GetUserStatusResult><IsActive>false</IsActive></GetUserStatusResult>";
			}
			else if (login != null && action == "GetAudioFileInfo")
			{
				// Names are relative to CourseProfiles with '/' between folder and file, as the
				// program stores them under its sound folder.
				StringBuilder list = new StringBuilder("<GetAudioFileInfoResult>");
				DirectoryInfo clips = new DirectoryInfo(Path.Combine(dataFolder, "CourseProfiles"));
				if (clips.Exists)
				{
					foreach (FileInfo clip in clips.GetFiles("*.wav", SearchOption.AllDirectories))
					{
						string name = clip.FullName.Substring(clips.FullName.Length + 1).Replace(Path.DirectorySeparatorChar, '/');
						list.Append("<GpsFileInfo><Name>" + SecurityElement.Escape(name) + "</Name><LastWriteTime>" +
							XmlConvert.ToString(clip.LastWriteTime, XmlDateTimeSerializationMode.RoundtripKind) + "</LastWriteTime></GpsFileInfo>");
					}
				}
				result = list.Append("</GetAudioFileInfoResult>").ToString();
			}
			else
			{
				response = Envelope("<soap:Fault><faultcode>soap:Client</faultcode><faultstring>The stand-in server does not serve " +
					SecurityElement.Escape(action) + "</faultstring><detail /></soap:Fault>");
				return 500;
			}
			response = Envelope("<" + action + "Response xmlns=\"" + ServiceNamespace + "\">" + result + "</" + action + "Response>");
			return 200;
		}

		static string Envelope(string body)
		{
			return "<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>" +
				body + "</soap:Body></soap:Envelope>";
		}

		static void Respond(Stream stream, int status, string contentType, byte[] body)
		{
			string reason = status == 200 ? "OK" : status == 404 ? "Not Found" : "Internal Server Error";
			Write(stream, Encoding.ASCII.GetBytes("HTTP/1.1 " + status + " " + reason + "\r\nContent-Type: " + contentType +
				"\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n"));
			Write(stream, body);
		}

		static void Write(Stream stream, byte[] bytes)
		{
			stream.Write(bytes, 0, bytes.Length);
		}

		/// <summary>
		/// Reads one header line byte by byte, so that the body stays unread in the stream.
		/// </summary>
		static string ReadLine(Stream stream)
		{
			StringBuilder line = new StringBuilder();
			int b;
			while ((b = stream.ReadByte()) >= 0 && b != '\n')
			{
				if (b != '\r')
					line.Append((char)b);
			}
			return line.ToString();
		}
	}
}
