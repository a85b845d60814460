/*
 * Writes objects to XML files, binary files or byte arrays and returns a
 * SerializeHelperReturnParameter instead of throwing. The file methods create the target folder
 * when it is missing and overwrite any existing file of the same name. Without a file name, they
 * use the object's runtime type name plus ".xml" or ".bin". A null input writes nothing in every
 * method, but only the XML method reports it as a failure.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml.Serialization;
using SerializeHelper.Model;

namespace SerializeHelper
{
    public class Serializer
    {
        /// <summary>
        /// Save an object as XML to a file.
        /// </summary>
        /// <typeparam name="T">Type of the C# object that will be converted to XML</typeparam>
        /// <paramref name="inputObject">The C# object to convert to XML</paramref>
        /// <paramref name="path">The path of where the XML file will be saved</paramref>
        /// <paramref name="returnparameter">Return parameter Successful determines success, Exception contains the exception (if not successful). </paramref>
        public SerializeHelperReturnParameter SaveObjectToXml<T>(T inputObject, string path, string specificFilename = null)
        {
            if (inputObject == null)
                return new SerializeHelperReturnParameter(false, "No object to save");

            try
            {
                if (!Directory.Exists(path))
                    Directory.CreateDirectory(path);

                // The name comes from the runtime type, while the serializer below uses the static
                // type T. An object of a derived class passed as its base type is therefore named
                // after the derived class.
                if (specificFilename == null) specificFilename = inputObject.GetType().Name + ".xml";

                // StreamWriter truncates an existing file, and the using block closes it even if
                // serialization throws.
                using (var sw = new StreamWriter(Path.Combine(path, specificFilename)))
                {
                    // XmlSerializer needs T to be public with a parameterless constructor;
                    // otherwise it throws, and the failure is returned.
                    var serializer = new XmlSerializer(typeof(T));
                    serializer.Serialize(sw, inputObject);
                    sw.Close();
                }
                
                return new SerializeHelperReturnParameter(true);
            }
            catch (Exception ex)
            {
                return new SerializeHelperReturnParameter(false, ex.Message, ex);
            }
        }

        /// <summary>
        /// Save an object as binary to a file.
        /// </summary>
        /// <typeparam name="T">Type of the C# object that will be saved as binary</typeparam>
        /// <paramref name="inputObject">The C# object to save as binary</paramref>
        /// <paramref name="path">The path of where the binary file will be saved</paramref>
        /// <paramref name="returnparameter">Return parameter Successful determines success, Exception contains the exception (if not successful). </paramref>
        public SerializeHelperReturnParameter SaveObjectToBinary<T>(T inputObject, string path, string specificFilename = null)
        {
            if (inputObject == null)
                return new SerializeHelperReturnParameter(true);

            try
            {
                if (!Directory.Exists(path))
                    Directory.CreateDirectory(path);

                if (specificFilename == null) specificFilename = inputObject.GetType().Name + ".bin";

                // FileMode.Create replaces any existing file with the new content.
                using (Stream stream = File.Open(Path.Combine(path, specificFilename), FileMode.Create))
                {
                    var bformatter = new BinaryFormatter();
                    bformatter.Serialize(stream, inputObject);
                }

                return new SerializeHelperReturnParameter(true);
            }
            catch (Exception ex)
            {
                return new SerializeHelperReturnParameter(false, ex.Message, ex);
            }
        }

        /// <summary>
        /// Save an C# object as binary
        /// </summary>
        /// <typeparam name="T">Type of the C# object that will be saved as binary</typeparam>
        /// <paramref name="inputObject">The C# object to convert to a byte array</paramref>
        /// <paramref name="returnparameter">Return parameter Successful determines success, Exception contains the exception (if not successful). </paramref>
        public SerializeHelperReturnParameter SaveObjectToByteArray<T>(T inputObject, out byte[] bytes)
        {
            // bytes is set first, so it stays null both on null input and when serialization
            // fails.
            bytes = null;

            if (inputObject == null)
                return new SerializeHelperReturnParameter(true);

            try
            {
                var bf = new BinaryFormatter();

                using (var stream = new MemoryStream())
                {
                    bf.Serialize(stream, inputObject);
                    bytes = stream.ToArray();
                }

                return new SerializeHelperReturnParameter(true);
            }
            catch (Exception ex)
            {
                return new SerializeHelperReturnParameter(false, ex.Message, ex);
            }
        }
    }
}
