// Replaces the maker's library NiloxUniversalLib (not served by any registry); written from its callers in IxsaTra.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace NiloxUniversalLib.FIleManipulation
{
    /// <summary>
    /// A binary buffer: ints as 4 bytes, strings as their UTF-8 length and bytes
    /// </summary>
    public class FileManipulator
    {
        private List<byte> buffer = new List<byte>();
        private int position = 0;

        public void Write(int value)
        {
            buffer.AddRange(BitConverter.GetBytes(value));
        }
        public void Write(string value)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(value);
            Write(bytes.Length);
            buffer.AddRange(bytes);
        }
        public void saveToFile(string path, bool overwrite)
        {
            if (overwrite || !File.Exists(path))
                File.WriteAllBytes(path, buffer.ToArray());
        }
        public void loadFromFile(string path)
        {
            buffer = new List<byte>(File.ReadAllBytes(path));
            position = 0;
        }
        /// <param name="moveReadPosition">true moves the read position past the value</param>
        public int ReadInt(bool moveReadPosition)
        {
            int value = BitConverter.ToInt32(buffer.ToArray(), position);
            if (moveReadPosition)
                position += 4;
            return value;
        }
        /// <param name="moveReadPosition">true moves the read position past the value</param>
        public string ReadString(bool moveReadPosition)
        {
            int length = ReadInt(false);
            string value = Encoding.UTF8.GetString(buffer.ToArray(), position + 4, length);
            if (moveReadPosition)
                position += 4 + length;
            return value;
        }
    }
}
