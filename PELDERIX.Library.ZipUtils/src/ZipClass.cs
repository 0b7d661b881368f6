/*
 * Builds ZIP archives from a folder tree or a list of files using SharpZipLib, and compresses or
 * decompresses single files with BZip2. The ZIP methods create the output file and open a
 * ZipOutputStream held in a field. Each file then goes through AddFile and AddFileSeekableOutput,
 * which copy it in chunks into a new entry. Entry names come from EntryName, which strips the
 * prefix m_strRemovePath; the public method sets that prefix before any entry is added. Because
 * the stream and prefix are shared fields, calls on one instance must not overlap.
 */
using System;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.BZip2;
using ICSharpCode.SharpZipLib;

namespace PELDERIX.Library.ZipUtils
{
    public class ZipClass
    {
        /// <summary>
        /// Non-null only during a CompressDirectory or CompressFiles call; AddFolder and
        /// AddFileSeekableOutput write every entry to it.
        /// </summary>
        ZipOutputStream zosStream = null;
        FileStream fsZipFile = null;
        /// <summary>
        /// Prefix cut from full paths to form entry names; when empty, the whole path minus leading
        /// separators becomes the name.
        /// </summary>
        string m_strRemovePath = "";
        /// <summary>
        /// Deflate level passed to SetLevel, on SharpZipLib's 0 to 9 scale.
        /// </summary>
        int CompressLevel = 6;

        public ZipClass()
        {
        }

        public void CompressDirectory(string argZipFileName, string argFolder, bool argRecursive, bool argIncludeRoot)
        {
            // Without the root, argFolder itself is stripped, so "C:\data\docs\a.txt" becomes the
            // entry "a.txt".
            m_strRemovePath = argFolder;

            if (argIncludeRoot)
            {
                m_strRemovePath = m_strRemovePath.TrimEnd(new char[] { '\\', '/' });
                // Keeps everything up to the last separator, so "C:\data\docs\" becomes "C:\data\"
                // and the folder name itself stays in the entry names.
                m_strRemovePath = m_strRemovePath.Substring(0, m_strRemovePath.LastIndexOfAny(new char[] { '\\', '/' }) + 1);
            }

            fsZipFile = File.Create(argZipFileName);
            zosStream = new ZipOutputStream(fsZipFile);
            zosStream.SetLevel(CompressLevel);
            try
            {
                CompressFolder(argFolder, argRecursive, "*");
            }
            finally
            {
                // Closing the ZIP stream writes the archive's central directory; the archive is
                // incomplete until then. It also closes the file when a file cannot be read.
                zosStream.Close();
                zosStream = null;
            }

        }

        public void CompressFiles(string argZipFileName, string[] argFiles)
        {
            int filesCount = 0;
            // With an empty prefix, "/home/u/a.txt" is stored as "home/u/a.txt".
            m_strRemovePath = "";

            fsZipFile = File.Create(argZipFileName);
            zosStream = new ZipOutputStream(fsZipFile);
            zosStream.SetLevel(CompressLevel);

            try
            {
                foreach (string file in argFiles)
                {
                    // AddFile skips paths that are not existing files without an error, so the
                    // archive may hold fewer entries than argFiles.
                    AddFile(file, 8192);
                    filesCount++;
                } // foreach
            }
            finally
            {
                zosStream.Close();
                zosStream = null;
            }

        }

        public void CompressFile(string strDescFileName ,string strSrcFileName)
        {
            FileStream fsIn = File.OpenRead(strSrcFileName);
            FileStream fsOut = File.Create(strDescFileName);
            // Passing true makes BZip2.Compress close both streams when it finishes.
            BZip2.Compress(fsIn, fsOut, true, 4096);
        }

        public void DecompressFile(string strDescFileName, string strSrcFileName)
        {
            FileStream fsIn = File.OpenRead(strSrcFileName);
            FileStream fsOut = File.Create(strDescFileName);
            BZip2.Decompress(fsIn, fsOut, true);
        }

        /// <summary>
        /// Writes the folder's files, then its own directory entry, then recurses depth-first into
        /// subfolders. The count includes the root folder even though AddFolder may skip it. For
        /// example, two files plus one empty subfolder, recursive, gives 2 + 1 + (0 + 1) = 4.
        /// </summary>
        int CompressFolder(string argBasePath, bool argRecursive, string argSearchPattern)
        {
            int filesCount = 0;
            string[] files = Directory.GetFiles(argBasePath, argSearchPattern);

            foreach (string file in files)
            {
                AddFile(file, 8192);
                filesCount++;
            } // foreach

            AddFolder(argBasePath);
            filesCount++;

            if (argRecursive)
            {
                files = Directory.GetDirectories(argBasePath);

                foreach (string file in files)
                {
                    filesCount += CompressFolder(file, argRecursive, argSearchPattern);
                } // foreach
            }

            return filesCount;
        }

        private void AddFolder(string argFolderName)
        {
            argFolderName = EntryName(argFolderName);
            // The folder compressed without its root is the archive itself and has no entry.
            if (argFolderName.Length == 0)
                return;

            // A trailing '/' marks a ZIP entry as a directory.
            if (!((argFolderName.Length != 0) && argFolderName.EndsWith("/")))
                argFolderName += '/';

            ZipEntry entry = new ZipEntry(argFolderName);

            zosStream.PutNextEntry(entry);

        }

        private void AddFile(string argFileName, int argBufferSize)
        {
            if (File.Exists(argFileName))
            {
                AddFileSeekableOutput(argFileName, EntryName(argFileName), argBufferSize);
            }
        }

        // The entry name is the path less m_strRemovePath, with no leading separator.
        string EntryName(string argPath)
        {
            // Substring needs the path to start with the prefix; paths from Directory.GetFiles and
            // GetDirectories keep argFolder's text, so they do. With prefix "C:\data\",
            // "C:\data\docs\a.txt" gives "docs\a.txt".
            return argPath.Substring(m_strRemovePath.Length).TrimStart(new char[] { '\\', '/' });
        }


        void AddFileSeekableOutput(string strFile, string strEntryPath, int iMaximumBufferSize)
        {
            ZipEntry entry = new ZipEntry(strEntryPath);
            FileInfo fiInfo = new FileInfo(strFile);
            entry.DateTime = fiInfo.LastWriteTime;
            // Size is set before any data is written, taken from the file's length on disk.
            entry.Size = fiInfo.Length;
            entry.CompressionMethod = CompressionMethod.Deflated;

            FileStream streamFileStream = File.OpenRead(strFile);

            try
            {
                byte[] buffer;
                // The buffer is never larger than the file, so an empty file gets a zero-length
                // buffer, Read returns 0 and the entry stays empty.
                if (streamFileStream.Length <= iMaximumBufferSize)
                    buffer = new byte[streamFileStream.Length];
                else
                    buffer = new byte[iMaximumBufferSize];

                zosStream.PutNextEntry(entry);

                int step = 0;
                do
                {
                    // Read may return fewer bytes than the buffer holds, so only step bytes are
                    // written; a return of 0 ends the loop after a zero-length Write.
                    step = streamFileStream.Read(buffer, 0, buffer.Length);
                    zosStream.Write(buffer, 0, step);

                } while (step > 0);

            }
            finally
            {
                // Only the source file is closed here; the ZIP entry is finished by the next
                // PutNextEntry or by Close.
                streamFileStream.Close();

            }
        }


    }
}
