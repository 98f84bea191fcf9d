using System;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace CALVABEX.UpdaterLib.FirmwareHandling
{
    /// <summary>
    /// reads and writes firmware files
    /// </summary>
    public class FirmwareFactory
    {
        private FirmwareFactory()
        {
        }

        /// <summary>
        /// resolves the serialized firmware record to the Firmware type and refuses any other type
        /// </summary>
        private sealed class FirmwareBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                string shortName = typeName.Substring(typeName.LastIndexOf('.') + 1);
                if (shortName.Equals(typeof(Firmware).Name))
                    return typeof(Firmware);
                throw new SerializationException("Unexpected type in firmware file: " + typeName);
            }
        }

        /// <summary>
        /// reads a serialized firmware file
        /// </summary>
        /// <param name="name">path of the .bin file</param>
        /// <returns>the firmware stored in the file</returns>
        public static Firmware getInstance(string name)
        {
            Stream stream = File.OpenRead(name);
            BinaryFormatter formatter = new BinaryFormatter();
            formatter.Binder = new FirmwareBinder();
            try
            {
                object deserialized = formatter.Deserialize(stream);
                Type type = deserialized.GetType();
                string device = "";
                string version = "";
                byte[] data = new byte[0];
                foreach (FieldInfo field in type.GetFields())
                {
                    if (field.Name.Equals("device"))
                        device = (string)field.GetValue(deserialized);
                    if (field.Name.Equals("version"))
                        version = (string)field.GetValue(deserialized);
                    if (field.Name.Equals("data"))
                        data = (byte[])field.GetValue(deserialized);
                }
                Firmware firmware = new Firmware();
                firmware.device = device;
                firmware.version = version;
                firmware.data = data;
                return firmware;
            }
            catch (SerializationException ex)
            {
                Console.WriteLine(ex.Message);
                throw;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                throw;
            }
            finally
            {
                stream.Close();
            }
        }

        /// <summary>
        /// writes a firmware to a file
        /// </summary>
        /// <param name="path">path of the file</param>
        /// <param name="firmware">firmware to write</param>
        public static void serializeInstance(string path, Firmware firmware)
        {
            Stream stream = File.Create(path);
            try
            {
                BinaryFormatter formatter = new BinaryFormatter();
                formatter.Serialize(stream, firmware);
            }
            finally
            {
                stream.Close();
            }
        }

        /// <summary>
        /// reads the firmware data from a .bin or .mot file
        /// </summary>
        /// <param name="filepath">path of the firmware file</param>
        /// <param name="sizeOfRom">size of the rom of the device</param>
        /// <returns>the firmware data</returns>
        public static byte[] getFirmwareData(string filepath, int sizeOfRom)
        {
            if (filepath.EndsWith(".bin"))
            {
                return getInstance(filepath).data;
            }
            else if (filepath.EndsWith(".mot"))
            {
                MotorolaSRecord record = new MotorolaSRecord(filepath, sizeOfRom);
                return record.Data;
            }
            else
            {
                throw new IOException("Can only read .bin or .mot files");
            }
        }
    }
}
