using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;


namespace Protocols.Common
{
    /// <summary>
    /// RtuFileSystem can be used by the Rtu to be able to provide list of files present
    /// and be able to send a particular file
    /// </summary>
    public class RtuFileSystem : IDisposable
    {
        string rtuName;
        Dictionary<uint, FileInfo> handleMap;
        uint nextHandle;

        string RtuName
        {
            get { return rtuName; }
            set { rtuName = value; }
        }
        Dictionary<uint, FileInfo> HandleMap
        {
            get { return handleMap; }
            set { handleMap = value; }
        }
        /// <summary>
        /// Each read advances the counter and uses up a value. For example, 5 yields 6, and
        /// uint.MaxValue wraps to 0 and then yields 1, so
        /// the getter never returns 0.
        /// </summary>
        uint NextHandle
        {
            get 
            {
                if (nextHandle == uint.MaxValue)
                    nextHandle = 0;

                if (++nextHandle == 0)
                  ++nextHandle;

                return nextHandle; 
            }
            set { nextHandle = value; }
        }

        public RtuFileSystem(string rtuName)
        {
            RtuName = rtuName;
            // Casting the tick count to int keeps only its low 32 bits, which is enough for a
            // seed.
            Random rd = new Random((int) DateTime.Now.Ticks);
            // The starting point is random in 1 to Int32.MaxValue - 1, and the first handle issued
            // is one above it.
            NextHandle = (uint) rd.Next(1, Int32.MaxValue);

            HandleMap = new Dictionary<uint, FileInfo>();
            IsolatedStorageFile isf = IsolatedStorageFile.GetUserStoreForAssembly();
            // Folder not present. Let's create it.
            if (!isf.GetDirectoryNames("*").Contains(rtuName))
            {
                try
                {
                    isf.CreateDirectory(rtuName);
                }
                catch (IsolatedStorageException) {
                    NextHandle = 0; // treat the condition where there is insufficient storage
                }
            }
            isf.Close();
        }

        public bool IsDirectory(string fileName)
        {
            if (nextHandle == 0)               // treat the condition where there is insufficient storage
                return false;

            // Opens and immediately closes a temporary handle. The block size is irrelevant
            // because no data is read.
            uint directoryHandle = OpenFile(fileName, FileMode.Open, FileAccess.Read, 100);
            bool result = IsDirectory(directoryHandle);
            CloseFile(directoryHandle);

            return result;
        }
        public uint LengthFile(string fileName)
        {
            if (nextHandle == 0)               // treat the condition where there is insufficient storage
                return 0;

            // For a directory, the length is the number of entries it holds, not a byte count.
            if (IsDirectory(fileName))
            {
                return (uint)(DirectoryNames(fileName).Length + FileNames(fileName).Length);
            }
            else
            {
                uint fileHandle = OpenFile(fileName, FileMode.Open, FileAccess.Read, 100);
                uint retValue = LengthFile(fileHandle);
                CloseFile(fileHandle);
                return retValue;
            }
        }
        public void CreateDirectory(string fileName)
        {
            if (nextHandle == 0)               // treat the condition where there is insufficient storage
                return;

            string directoryPath = PathName(fileName);
            IsolatedStorageFile isf = IsolatedStorageFile.GetUserStoreForAssembly();
            isf.CreateDirectory(directoryPath);
            isf.Close();
        }
        public void DeleteDirectory(string fileName)
        {
            if (nextHandle == 0)               // treat the condition where there is insufficient storage
                return;

            string directoryPath = PathName(fileName);
            IsolatedStorageFile  isf = IsolatedStorageFile.GetUserStoreForAssembly();
            isf.DeleteDirectory(directoryPath);
            isf.Close();
        }
        public string[] DirectoryNames(string fileName)
        {
            if (nextHandle == 0)               // treat the condition where there is insufficient storage
                return null;

            string pathName = PathName(fileName);
            // Appending the wildcard lists the entries inside the folder rather than matching the
            // folder itself.
            pathName += Path.DirectorySeparatorChar + "*";
            IsolatedStorageFile isf = IsolatedStorageFile.GetUserStoreForAssembly();
            string[] directories = isf.GetDirectoryNames(pathName);
            isf.Close();

            return directories;
        }
        public string[] FileNames(string fileName)
        {
            if (nextHandle == 0)               // treat the condition where there is insufficient storage
                return null;

            string pathName = PathName(fileName) + Path.DirectorySeparatorChar + "*";
            IsolatedStorageFile isf = IsolatedStorageFile.GetUserStoreForAssembly();
            string[] files = isf.GetFileNames(pathName);
            isf.Close();

            return files;
        }

        /// <summary>
        /// The handle is taken before the stream is opened, so a failed open still uses up a handle
        /// value without registering it.
        /// </summary>
        public uint OpenFile(string fileName, FileMode fileMode, FileAccess fileAccess, uint blockSize)
        {
            if (nextHandle == 0)
                throw new ArgumentException("Invalid RTU Name");

            string path = PathName(fileName);
            IsolatedStorageFileStream isfStream = null;
            uint handle = NextHandle;

            try
            {
                IsolatedStorageFile isf = IsolatedStorageFile.GetUserStoreForAssembly();
                isfStream = new IsolatedStorageFileStream(path, fileMode, fileAccess, isf);
            }
            catch (UnauthorizedAccessException)
            {
                //If you attempt to open a file in multiple IsolatedStorageFile objects with different scopes that intersect, you will receive an UnauthorizedAccessException exception. 
                //Any files that you open should only be open in one application domain at a time. 
                //Ideally, the situation will never arise and when it does, instead of throwing an exception, we'll allow access
                //to the file. This is probabily not the right solution since this may occur in the case of a single process/scope
                //when it probably shouldn't.
                HandleMap.Add(handle, new FileInfo(fileName, blockSize, null, true));

                return handle;
            }
            catch (NotSupportedException ex)
            {
                // Odd exception: it occurs in a pocket pc and the mode was set to "CreateNew". rxToolExt file should be created. 
                // It seems C# seems to add a "T" to the file for creation - spooky.
                // If one tries the file opening again it works. 
                throw new FileNotFoundException(ex.Message);
            }

            HandleMap.Add(handle, new FileInfo(fileName, blockSize, isfStream, false));
            return handle;
        }
        public void DeleteFile(string fileName)
        {
            if (nextHandle == 0)
                throw new ArgumentException("Invalid RTU Name");

    // Check that the file isn't already open.

            foreach (FileInfo fileInfo in HandleMap.Values)
            {
                if (fileInfo.FileName == fileName)
                    throw new IOException();
            }
            
            if (IsDirectory(fileName))
            {
                DeleteDirectory(fileName);
                return;
            }

            string path = PathName(fileName);
            IsolatedStorageFile isf = IsolatedStorageFile.GetUserStoreForAssembly();
            isf.DeleteFile(path);
        }
        public void CloseFile(uint handle)
        {
            if (nextHandle == 0)
                throw new ArgumentException("Invalid RTU Name");

            if (!HandleMap.ContainsKey(handle))
                throw new ArgumentException(ProtocolStrings.InvalidHandle, "handle");

            // Directory entries hold no stream, so there is nothing to flush.
            if (!HandleMap[handle].IsDirectory)
            {
                IsolatedStorageFileStream isfs = HandleMap[handle].IsfStream;
                isfs.Flush();
                isfs.Close();
            }

            HandleMap.Remove(handle);

        }
        public bool ReadNextBlock(uint handle, out byte[] readData, uint blockNumber, out uint countRead)
        {
            if (!HandleMap.ContainsKey(handle))
                throw new ArgumentException(ProtocolStrings.InvalidHandle, "handle");

            FileInfo finfo = HandleMap[handle];
            if (finfo.IsDirectory)
            {
                readData = new byte[0];
                countRead = 0;
                return false;
            }
            // Blocks must be asked for strictly in sequence. The counter advances before the read,
            // so a read that throws still consumes the block number.
            if (blockNumber != finfo.CurrentBlock)
                throw new ArgumentException(ProtocolStrings.InvalidBlockNumber, "blockNumber");

            ++finfo.CurrentBlock;
            readData = new byte[finfo.BlockSize];


            countRead = (uint) finfo.IsfStream.Read(readData, 0, (int) finfo.BlockSize);
            // Returns true only for a full block. With a block size of 100, a 250-byte file gives
            // 100, 100 and then 50 bytes, and the third call returns false. Only countRead bytes
            // of readData are valid.
            return (countRead == finfo.BlockSize);
        }
        public bool WriteNextBlock(uint handle, byte[] writeData, uint blockNumber)
        {
            if (!HandleMap.ContainsKey(handle))
                throw new ArgumentException(ProtocolStrings.InvalidHandle, "handle");

            FileInfo finfo = HandleMap[handle];
            if (finfo.IsDirectory)
                return false;

            if (blockNumber != finfo.CurrentBlock)
                throw new ArgumentException(ProtocolStrings.InvalidBlockNumber, "blockNumber");

            ++finfo.CurrentBlock;
            // The whole array is written, whatever its length compared with BlockSize.
            finfo.IsfStream.Write(writeData, 0, writeData.Length);
            return true;
        }
        public uint MaxBlockSize(uint handle)
        {
            if (!HandleMap.ContainsKey(handle))
                throw new ArgumentException(ProtocolStrings.InvalidHandle, "handle");

            return HandleMap[handle].BlockSize;
        }
        public bool IsDirectory(uint handle)
        {
            if (!HandleMap.ContainsKey(handle))
                throw new ArgumentException(ProtocolStrings.InvalidHandle, "handle");

            return HandleMap[handle].IsDirectory;
        }
        public uint LengthFile(uint handle)
        {
            if (!HandleMap.ContainsKey(handle))
                throw new ArgumentException(ProtocolStrings.InvalidHandle, "handle");

            if (IsDirectory(handle))
            {
                return (uint) (DirectoryNames(HandleMap[handle].FileName).Length + 
                              FileNames(HandleMap[handle].FileName).Length);
            }
            IsolatedStorageFileStream isfStream = HandleMap[handle].IsfStream;
            return (uint) isfStream.Length;
        }
        public uint LengthFile(uint handle, string fileName)
        {
            if (!HandleMap.ContainsKey(handle))
                throw new ArgumentException(ProtocolStrings.InvalidHandle, "handle");

            if (!IsDirectory(handle))
                throw new ArgumentException(ProtocolStrings.InvalidHandle, "handle");

            // Only valid on a directory handle. The name is resolved relative to that directory.
            return LengthFile(HandleMap[handle].FileName + "\\" +fileName);
        }
        public string[] DirectoryNames(uint handle)
        {
            if (!HandleMap.ContainsKey(handle))
                throw new ArgumentException(ProtocolStrings.InvalidHandle, "handle");
            
            return (IsDirectory(handle)) ? DirectoryNames(HandleMap[handle].FileName) : null;
        }
        public string[] FileNames(uint handle)
        {
            if (!HandleMap.ContainsKey(handle))
                throw new ArgumentException(ProtocolStrings.InvalidHandle, "handle");

            return (IsDirectory(handle)) ? FileNames(HandleMap[handle].FileName) : null;
        }

        string PathName(string fileName)
        {
            if (fileName != null)
            {
                fileName = fileName.Trim();
                // Leading backslashes are stripped after trimming, so " \\logs" becomes "logs"
                // before the unit folder is prefixed.
                while (fileName.StartsWith("\\"))
                    fileName = fileName.Remove(0, 1);

                // Any segment of two or more characters made only of dots and spaces, such as ".."
                // or ". .", is rejected, so a name cannot climb out of the unit's folder. A single
                // "." is allowed.
                foreach (string segment in fileName.Split('\\', '/'))
                {
                    string trimmed = segment.Trim();
                    if (trimmed.Length > 1 && trimmed.Trim('.', ' ').Length == 0)
                        throw new ArgumentException("Invalid file name", "fileName");
                }
            }

            // Every path is rooted at the unit folder, joined with the platform's separator (a
            // backslash is a name character under Mono). A null or empty name maps to that folder
            // itself.
            string path = RtuName;
            if (!string.IsNullOrEmpty(fileName))
                path += Path.DirectorySeparatorChar + fileName.Replace('\\', Path.DirectorySeparatorChar);
            return path;
        }
        

        #region IDisposable pattern
        public void Dispose()
        // IDisposable
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Directory entries have a null stream and are skipped.
                foreach (FileInfo fi in HandleMap.Values)
                {
                    if (fi.IsfStream != null)
                        fi.IsfStream.Close();
                }
                HandleMap.Clear();
            }
        }
        #endregion
    }
}
