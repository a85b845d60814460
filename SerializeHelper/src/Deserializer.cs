/*
 * Reads objects back from XML files, binary files or byte arrays. No method throws: each fills an
 * out SerializeHelperReturnParameter, and on any exception it records the message and exception
 * and returns default(T). A missing file is not treated as an error. The caller's default value is
 * returned instead, and it can optionally be written to disk so the file exists the next time.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml.Serialization;
using SerializeHelper.Model;

namespace SerializeHelper
{
    /// <summary>
    /// General deserializer
    /// </summary>
    public class Deserializer
    {
        /// <summary>
        /// Open an XML file and convert to object from a given path.
        /// </summary>
        /// <remarks>
        /// The object must be serializable, you cannot specify which serializer, you must use the given XmlSerializer.
        /// </remarks>
        /// <typeparam name="T">Type of the C# object that the XML data will be converted to</typeparam>
        /// <paramref name="path">The path of the XML file to open</paramref>
        /// <paramref name="returnparameter">Return parameter Successful determines success, Error and Exception contain the error (if not successful). </paramref>
        public T OpenFromXml<T>(string path, out SerializeHelperReturnParameter returnParameter, T defaultValue = default(T), string specificFilename = null, bool saveDefaultObject = false)
        {
            try
            {
                // With no name given, the file is the type name plus ".xml"; for T = MySettings
                // that is "MySettings.xml".
                if (specificFilename == null) specificFilename = typeof(T).Name + ".xml";
                
                // The folder and name are joined with a Windows backslash rather than with
                // Path.Combine.
                var fullpath = path + "\\" + specificFilename;
                var deserializer = new XmlSerializer(typeof(T));
                if (!File.Exists(fullpath))
                {
                    if (saveDefaultObject)
                    {
                        // The default is written only when saveDefaultObject is set and the value
                        // differs from default(T), for example non-null for a reference type. The
                        // result of that save is ignored.
                        if (!Equals(defaultValue, default(T)))
                        {
                            new Serializer().SaveObjectToXml(defaultValue, path, specificFilename);
                        }
                    }

                    // A missing file counts as success and hands back the caller's default.
                    returnParameter = new SerializeHelperReturnParameter(true);
                    return defaultValue;
                }

                T obj;
                // The file is opened read-only with FileShare.Read, so other readers are not
                // blocked during deserialization.
                using (var file = new FileStream(fullpath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    obj = (T)deserializer.Deserialize(file);
                }

                returnParameter = new SerializeHelperReturnParameter(true);
                return obj;
            }
            catch (Exception exception)
            {
                returnParameter = new SerializeHelperReturnParameter(false, exception.Message, exception);

                // The caller gets default(T) here, not defaultValue.
                return default(T);
            }
        }

        /// <summary>
        /// Open an binary file and convert to object from a given path.
        /// </summary>
        /// <typeparam name="T">Type of the C# object that the binary data will be converted to</typeparam>
        /// <paramref name="path">The path of the binary file to open</paramref>
        /// <paramref name="returnparameter">Return parameter Successful determines success, Exception contains the exception (if not successful). </paramref>
        public T OpenFromBinary<T>(string path, out SerializeHelperReturnParameter returnParameter, T defaultValue = default(T), string specificFilename = null, bool saveDefaultObject = false)
        {
            try
            {
                // With no name given, the file is the type name plus ".bin".
                if (specificFilename == null) specificFilename = typeof(T).Name + ".bin";
                
                var fullpath = path + "\\" + specificFilename;
                if (!File.Exists(fullpath))
                {
                    if (saveDefaultObject)
                    {
                        if (!Equals(defaultValue, default(T)))
                        {
                            new Serializer().SaveObjectToBinary(defaultValue, path, specificFilename);
                        }
                    }

                    returnParameter = new SerializeHelperReturnParameter(true);
                    return defaultValue;
                }

                using (Stream open = File.Open(fullpath, FileMode.Open, FileAccess.Read))
                {
                    var binaryFormatter = new BinaryFormatter();
                    // Successful is set before Deserialize runs; if Deserialize throws, the catch
                    // replaces it with a failure result.
                    returnParameter = new SerializeHelperReturnParameter(true);
                    return (T) binaryFormatter.Deserialize(open);
                }

            }
            catch (Exception exception)
            {
                returnParameter = new SerializeHelperReturnParameter(false, exception.Message, exception);

                return default(T);
            }
        }

        /// <summary>
        /// Open a C# object that was save with SaveObjectToByteArray
        /// </summary>
        /// <typeparam name="T">Type of the C# object that the binary data will be converted to</typeparam>
        /// <paramref name="byteArray">The byte array to read</paramref>
        /// <paramref name="returnparameter">Return parameter Successful determines success, Exception contains the exception (if not successful). </paramref>
        public T OpenFromByteArray<T>(byte[] byteArray, out SerializeHelperReturnParameter returnParameter, T defaultValue = default(T))
        {
            try
            {
                returnParameter = new SerializeHelperReturnParameter(true);
                using (var memory = new MemoryStream())
                {
                    var bf = new BinaryFormatter();
                    // The array is copied into a stream, which is then rewound so BinaryFormatter
                    // reads from the start. A null array throws here and is reported as a failure.
                    memory.Write(byteArray, 0, byteArray.Length);
                    memory.Seek(0, SeekOrigin.Begin);
                    return (T)bf.Deserialize(memory);
                }
            }
            catch (Exception ex)
            {
                returnParameter = new SerializeHelperReturnParameter(false, ex.Message, ex);
                return default(T);
            }
        }
    }
}
