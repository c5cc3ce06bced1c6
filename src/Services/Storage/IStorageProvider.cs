/*
 * Describes one storage back end that StorageService reaches by provider name. It works on paths
 * relative to the provider, can list, create and delete files and folders, and copies files
 * between itself and the local file system through import and export.
 */
using System;
using System.IO;
using System.Xml;

namespace MelbeMex.Sys.Services.Storage
{
    /// <summary>
    /// Stores streams, XML documents and objects under relative file paths.
    /// </summary>
    public interface IStorageProvider
    {
        string GetPathFromFilePath(string filePath);
        string GetFileNameFromFilePath(string filePath);
        Stream LoadStream(string filePath);
        XmlDocument LoadXmlDocument(string filePath);
        object LoadObject(string filePath, Type type);
        void SaveStream(string filePath, Stream stream);
        void SaveXmlDocument(string filePath, XmlDocument document);
        void SaveObject(string filePath, object graph);
        bool PathExists(string path);
        bool FileExists(string filePath);
        string[] GetFileNames(string path, string filter);
        string[] GetPathNames(string path, string filter);
        void DeleteFile(string filePath);
        /// <summary>
        /// DirectoryNotEmptyException is the exception type defined for a non-recursive delete of a
        /// folder that still has entries.
        /// </summary>
        void DeletePath(string path, bool recursive);
        void CreatePath(string path);
        void ImportFile(string filePath, string fileSystemPath, bool deleteWhenImported);
        void ExportFile(string filePath, string fileSystemPath, bool deleteWhenExported);
    }
}
