/*
 * Thin static wrappers over System.IO for deleting, testing, reading and writing files by path,
 * reading and writing either raw bytes or text. Both readers open the file with FileMode.Open and
 * fail when it is missing. Both writers use FileMode.Create, so an existing file is truncated and
 * replaced. Exceptions thrown while writing are caught and logged to the Unity console, so the
 * caller never sees them. Exceptions from opening the stream are not caught.
 */
using System.IO;
using UnityEngine;

namespace SwrveUnity
{
    public static class CrossPlatformFile
    {
        public static void Delete(string path)
        {
            File.Delete(path);
        }

        public static bool Exists(string path)
        {
            return File.Exists(path);
        }

        public static byte[] ReadAllBytes(string path)
        {
            byte[] result = null;
            using (FileStream fsSource = new FileStream(path, FileMode.Open))
            {
                // The buffer is sized from the stream length, and a single Read call fills it, so
                // the length is cast to int.
                result = new byte[fsSource.Length];
                using (BinaryReader streamReader = new BinaryReader(fsSource))
                {
                    streamReader.Read(result, 0, (int)fsSource.Length);
                }
            }
            return result;
        }

        public static string LoadText(string path)
        {
            string result = null;
            using (FileStream fsSource = new FileStream(path, FileMode.Open))
            {
                using (StreamReader streamReader = new StreamReader(fsSource))
                {
                    result = streamReader.ReadToEnd();
                }
            }
            return result;
        }

        public static void SaveBytes(string path, byte[] bytes)
        {
            // The file is created or truncated before writing starts, so a failed write can leave
            // it empty or partly written.
            using (FileStream fsSource = File.Open(path, FileMode.Create))
            {
                using (BinaryWriter streamWriter = new BinaryWriter(fsSource))
                {
                    try
                    {
                        streamWriter.Write(bytes);
                    }
                    catch (System.Exception e)
                    {
                        Debug.LogError(e);
                    }
                }
            }
        }

        public static void SaveText(string path, string data)
        {
            using (FileStream fsSource = new FileStream(path, FileMode.Create))
            {
                using (StreamWriter streamWriter = new StreamWriter(fsSource))
                {
                    try
                    {
                        streamWriter.Write(data);
                    }
                    catch (System.Exception e)
                    {
                        Debug.LogError(e);
                    }
                }
            }
        }
    }
}
