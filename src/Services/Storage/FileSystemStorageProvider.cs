/*
 * Stores streams, XML documents and XML-serialized objects as files below a base directory, where
 * a leading ~ in the base path stands for the directory returned by Win32.GetBaseDirectory().
 * Every caller-supplied relative path goes through GetFullPath before any file access. Loading,
 * saving, deleting, importing and exporting a single file hold a lock object kept per path string,
 * so those operations on the same path run one at a time; directory listing, existence checks and
 * path creation take no such lock. Copies use a buffer sized by GetBufferSize from the data
 * length.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using log4net;

using MelbeMex.Sys.Config;
using MelbeMex.Sys.Loader;

namespace MelbeMex.Sys.Services.Storage
{
	public class FileSystemStorageProvider : ProviderBaseClass, IStorageProvider
	{
		public FileSystemStorageProvider()
			: this(@"~")
		{
		}
		private string _basePath = @"~";

		/// <summary>
		/// Bounds applied by GetBufferSize: 2 KiB and 1 MiB.
		/// </summary>
		private int _bufferLowerLimit = 2048;
		private int _bufferUpperLimit = 1048576;

		/// <summary>
		/// Entries are added for each distinct path string and never removed; keys are the paths as
		/// passed, not the resolved full paths.
		/// </summary>
		private Dictionary<string, object> _lockObjects = new Dictionary<string, object>();

		private static ILog _log = LogManager.GetLogger(typeof(FileSystemStorageProvider));

		public FileSystemStorageProvider(string basePath)
			: base("FileSystemProvider", string.Format("Structured Storage on Filesystem with BasePath '{0}'", basePath))
		{
			if (_log.IsInfoEnabled) _log.Info("Ctor : BasePath = " + (basePath != null ? basePath : "<null>"));
			_basePath = basePath;
			// The trailing backslash turns the default "~" into "~\", the prefix GetFullPath looks
			// for.
			if (!basePath.EndsWith(@"\")) _basePath += @"\";
		}

		/// <summary>
		/// Lookup inside the lock, as the dictionary is not safe to read while another thread adds
		/// to it, so only one object is ever created per path.
		/// </summary>
		private object GetLockObject(string path)
		{
			object o = null;
			lock (_lockObjects)
			{
				if (!_lockObjects.TryGetValue(path, out o))
				{
					o = new object();
					_lockObjects.Add(path, o);
				}
			}
			return o;
		}

		public int BufferLowerLimit
		{
			get { return _bufferLowerLimit; }
			set { _bufferLowerLimit = value; }
		}

		public int BufferUpperLimit
		{
			get { return _bufferUpperLimit; }
			set { _bufferUpperLimit = value; }
		}

		public string BasePath
		{
			get { return _basePath; }
			// Unlike the constructor, the setter adds no trailing backslash, so a bare "~" set
			// here is not substituted by GetFullPath.
			set { _basePath = value; }
		}

		private string GetFullPath(string path)
		{
			string rootPath = _basePath;
			if (rootPath.StartsWith(@"~\"))
			{
				rootPath = rootPath.Replace(@"~\", Win32.GetBaseDirectory());
			}
			return Path.Combine(rootPath, path);
		}

		private int GetBufferSize(long targetSize)
		{
			// Takes a quarter of the size rounded down to a multiple of 1024, then clamps to the
			// limits: 10,000,000 bytes gives 2,499,584 and is capped at 1,048,576; 20,000 gives
			// 4096; 1,000 gives 0 and is raised to 2048.
			long newSize = targetSize / 4;
			newSize = (newSize / 1024) * 1024;
			if (newSize < _bufferLowerLimit) newSize = _bufferLowerLimit;
			if (newSize > _bufferUpperLimit) newSize = _bufferUpperLimit;
			if (newSize > Int32.MaxValue) return Int32.MaxValue;
			return (int)newSize;
		}

		#region IStorageProvider Members
		public string GetPathFromFilePath(string filePath)
		{
			return Path.GetDirectoryName(filePath);
		}

		public string GetFileNameFromFilePath(string filePath)
		{
			return Path.GetFileName(filePath);
		}

		public Stream LoadStream(string filePath)
		{
			MemoryStream ms = null;
			object o = GetLockObject(filePath);
			lock (o)
			{
				string fullPath = GetFullPath(filePath);
				if (!File.Exists(fullPath))
				{
					string text = string.Format("Could not find stream '{0}' in provider {1}", filePath, Name);
					throw new FileNotFoundException(text, filePath);
				}
				// The file is copied fully into memory so its handle is closed before return, and
				// the MemoryStream is rewound so the caller reads from the start.
				using (FileStream reader = new FileStream(fullPath, FileMode.Open, FileAccess.Read))
				{
					int bufferSize = GetBufferSize(reader.Length);
					if (reader.Length > Int32.MaxValue) ms = new MemoryStream(Int32.MaxValue);
					else ms = new MemoryStream((int)reader.Length);
					byte[] buffer = new byte[bufferSize];
					int r = reader.Read(buffer, 0, buffer.Length);
					while (r > 0)
					{
						ms.Write(buffer, 0, r);
						r = reader.Read(buffer, 0, buffer.Length);
					}
				}
				ms.Position = 0;
			}
			return ms;
		}

		public XmlDocument LoadXmlDocument(string filePath)
		{
			XmlDocument document = null;
			object o = GetLockObject(filePath);
			lock (o)
			{
			string fullPath = GetFullPath(filePath);
			if (!File.Exists(fullPath))
			{
				string text = string.Format("Could not find XmlDocument '{0}' in provider {1}", filePath, Name);
				throw new FileNotFoundException(text, filePath);
			}
			document = new XmlDocument();
			// With no resolver, external DTDs and entities referenced by the document are not
			// fetched while loading.
			document.XmlResolver = null;
			document.Load(GetFullPath(filePath));
			}
			return document;
		}

		public object LoadObject(string filePath, Type type)
		{
			object graph = null;
		    object o = GetLockObject(filePath);
			lock (o)
			{
			string fullPath = GetFullPath(filePath);
			if (!File.Exists(fullPath))
			{
				string text = string.Format("Could not find object '{0}' in provider {1}", filePath, Name);
				throw new FileNotFoundException(text, filePath);
			}
			using (FileStream reader = new FileStream(fullPath, FileMode.Open, FileAccess.Read))
			{
				// type must match the root type written by SaveObject, which serializes with the
				// graph's runtime type.
				XmlSerializer ser = new XmlSerializer(type);
				graph = ser.Deserialize(reader);
			}
			    return graph;
			}
		}

		public void SaveStream(string filePath, Stream stream)
		{
			object o = GetLockObject(filePath);
			lock (o)
			{
			// The directory part of filePath is created first, so saving into a new subfolder
			// works.
			CreatePath(GetPathFromFilePath(filePath));
			string fullPath = GetFullPath(filePath);
				using (FileStream writer = new FileStream(fullPath, FileMode.Create, FileAccess.Write))
				{
					int bufferSize = GetBufferSize(stream.Length);
					byte[] buffer = new byte[bufferSize];
					// The source is rewound and copied whole, whatever its current position, so it
					// must support seeking and Length; FileMode.Create truncates an existing file.
					stream.Position = 0;
					int r = stream.Read(buffer, 0, buffer.Length);
					while (r > 0)
					{
						writer.Write(buffer, 0, r);
						r = stream.Read(buffer, 0, buffer.Length);
					}
				}
			}
		}

		public void SaveXmlDocument(string filePath, XmlDocument document)
		{
			object o = GetLockObject(filePath);
			lock (o)
			{
			CreatePath(GetPathFromFilePath(filePath));
			string fullPath = GetFullPath(filePath);
			document.Save(fullPath);
			}
		}

		public void SaveObject(string filePath, object graph)
		{
			object o = GetLockObject(filePath);
			lock (o)
			{
			CreatePath(GetPathFromFilePath(filePath));
			string fullPath = GetFullPath(filePath);
				FileStream writer = new FileStream(fullPath, FileMode.Create, FileAccess.Write);
				try
				{
					XmlSerializer ser = new XmlSerializer(graph.GetType());
					ser.Serialize(writer, graph);
					writer.Flush();
				}
				finally
				{
					// Close errors are ignored so that they do not hide an exception from
					// Serialize or Flush.
					try { writer.Close(); }
					catch { }
				}
			}
		}

		public bool PathExists(string path)
		{
			string fullPath = GetFullPath(path);
			return Directory.Exists(fullPath);
		}

		public bool FileExists(string filePath)
		{
			string fullPath = GetFullPath(filePath);
			return File.Exists(fullPath);
		}

		public string[] GetFileNames(string path, string filter)
		{
			string fullPath = GetFullPath(path);
			if (!Directory.Exists(fullPath))
			{
				throw new DirectoryNotFoundException(string.Format("Could not find path '{0}' in provider {1}", path, Name));
			}
			string[] fileNames = Directory.GetFiles(fullPath, filter);
			string[] names = new string[fileNames.Length];
			// Only names are returned, without their directory part.
			for (int i = 0; i < fileNames.Length; ++i) names[i] = Path.GetFileName(fileNames[i]);
			return names;
		}

		public string[] GetPathNames(string path, string filter)
		{
			string fullPath = GetFullPath(path);
			if (!Directory.Exists(fullPath))
			{
				throw new DirectoryNotFoundException(string.Format("Could not find path '{0}' in provider {1}", path, Name));
			}
			string[] paths = Directory.GetDirectories(fullPath, filter);
			string[] names = new string[paths.Length];
			// Path.GetFileName of a directory path yields its last segment, the subdirectory name.
			for (int i = 0; i < paths.Length; ++i) names[i] = Path.GetFileName(paths[i]);
			return names;
		}

		public void DeleteFile(string filePath)
		{
			object o = GetLockObject(filePath);
			lock (o)
			{
			string fullPath = GetFullPath(filePath);
			if (File.Exists(fullPath)) File.Delete(fullPath);
			}
		}

		public void DeletePath(string path, bool recursive)
		{
			string fullPath = GetFullPath(path);
			// A missing directory is ignored rather than reported.
			if (Directory.Exists(fullPath))
			{
				if (recursive)
				{
					Directory.Delete(fullPath, recursive);
				}
				else
				{
					// Emptiness is checked first so the caller gets a DirectoryNotEmptyException
					// naming the provider path instead of the IOException Directory.Delete would
					// throw.
					if (Directory.GetFiles(fullPath).Length > 0 || Directory.GetDirectories(fullPath).Length > 0)
					{
						throw new DirectoryNotEmptyException("The directory is not empty", path);
					}
					Directory.Delete(fullPath);
				}
			}
		}

		public void CreatePath(string path)
		{
			string fullPath = GetFullPath(path);
			if (!Directory.Exists(fullPath)) Directory.CreateDirectory(fullPath);
		}

		public void ImportFile(string filePath, string fileSystemPath, bool deleteWhenImported)
		{
			object o = GetLockObject(filePath);
			lock (o)
			{
			// fileSystemPath is a plain filesystem path and is not resolved against the base path.
			if (!File.Exists(fileSystemPath))
			{
				throw new FileNotFoundException(string.Format("Could not find file '{0}' to import into path '{1}' in provider {2}", fileSystemPath, filePath, Name), fileSystemPath);
			}
			CreatePath(GetPathFromFilePath(filePath));
			string fullPath = GetFullPath(filePath);
			// An existing target is overwritten, and the source is deleted only after the copy has
			// succeeded.
			File.Copy(fileSystemPath, fullPath, true);
			if (deleteWhenImported) File.Delete(fileSystemPath);
			}
		}

		public void ExportFile(string filePath, string fileSystemPath, bool deleteWhenExported)
		{
			object o = GetLockObject(filePath);
			lock (o)
			{
			string fullPath = GetFullPath(filePath);
			if (!File.Exists(fullPath))
			{
				throw new FileNotFoundException(string.Format("Could not find filePath '{0}' to export into directory '{1}' from provider {2}", filePath, fileSystemPath, Name), filePath);
			}
			File.Copy(fullPath, fileSystemPath, true);
			// DeleteFile takes the same per-path lock; Monitor locks are re-entrant on one thread,
			// so this does not block.
			if (deleteWhenExported) DeleteFile(filePath);
			}
		}
		#endregion

	}
}
