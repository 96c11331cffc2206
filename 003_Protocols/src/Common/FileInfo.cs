/*
 * Bundles the state kept for one file: its name, an isolated-storage stream, a block size, a block
 * counter and a directory flag. Every field sits behind a plain get/set property with no checks,
 * so callers decide what each value means and own the stream.
 */
using System.IO.IsolatedStorage;

namespace Protocols.Common
{
    internal class FileInfo
    {
        private uint blockSize;
        private uint currentBlock;

        private string fileName;
        private IsolatedStorageFileStream isfStream;
        private bool isDirectory;

        internal string FileName
        {
            get { return fileName; }
            set { fileName = value; }
        }

        internal IsolatedStorageFileStream IsfStream
        {
            get { return isfStream; }
            set { isfStream = value; }
        }

        internal uint CurrentBlock
        {
            get { return currentBlock; }
            set { currentBlock = value; }
        }

        internal uint BlockSize
        {
            get { return blockSize; }
            set { blockSize = value; }
        }

        internal bool IsDirectory
        {
            get { return isDirectory; }
            set { isDirectory = value; }
        }

        /// <summary>
        /// CurrentBlock is not assigned here, so a new instance starts at block 0. A null stream is
        /// stored as given.
        /// </summary>
        public FileInfo(string fileName, uint blockSize, IsolatedStorageFileStream isfStream,
                        bool isDirectory)
        {
            FileName = fileName;
            BlockSize = blockSize;
            IsfStream = isfStream;
            IsDirectory = isDirectory;
        }
    }
}
