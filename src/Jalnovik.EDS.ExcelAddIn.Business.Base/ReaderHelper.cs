/*
 * Converts objects to and from bytes, files and streams with two serializers. ReaderHelper uses
 * BinaryFormatter, and DataContractSerializeHelper uses DataContractSerializer for one packet type
 * fixed by its type parameter. In DataContractSerializeHelper, Pack and UnPack are the core that
 * the file, XML-string and clone methods build on, so their null and failure handling carries
 * through all of them.
 */
using System.Text;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;

namespace Jalnovik.EDS.ExcelAddIn.Business.Base
{
    /// <summary>
    /// 读取 帮助类
    /// </summary>
    public class ReaderHelper
    {
        #region 磁盘操作
        /// <summary>
        /// 从磁盘反序列化
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="file"></param>
        /// <returns></returns>
        public static T Deserialize<T>(string file) where T : class
        {
            IFormatter fmt = new BinaryFormatter();
            using (FileStream fs = new FileStream(file, FileMode.Open, FileAccess.Read))
            {
                // Using `as T` makes a stream holding another type return null instead of
                // throwing.
                return fmt.Deserialize(fs) as T;
            }
        }

        /// <summary>
        /// 序列化到磁盘
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="file"></param>
        /// <param name="obj"></param>
        public static void Serialize<T>(string file, T obj) where T : class
        {
            IFormatter fmt = new BinaryFormatter();
            using (FileStream fs = new FileStream(file, FileMode.Create, FileAccess.Write))
            {
                fmt.Serialize(fs, obj);
            }
        }

        #endregion


        #region 转成字节数组

        public static byte[] Serialize<T>(T obj) where T : class
        {
            // A null input returns null rather than an empty array, and Deserialize(byte[]) maps
            // null back to null.
            if(obj==null)
            {
                return null;
            }
            IFormatter fmt = new BinaryFormatter();
            using (MemoryStream fs = new MemoryStream())
            {
                fmt.Serialize(fs, obj);
                // The stream is rewound after writing so that the whole serialized content,
                // fs.Length bytes, is copied into the buffer.
                fs.Position = 0;
                byte[] buf = new byte[fs.Length];
                fs.Read(buf, 0, buf.Length);
                fs.Close();
                return buf;
            }
        }

        /// <summary>
        /// 从字节数组反序列化
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="buf"></param>
        /// <returns></returns>
        public static T Deserialize<T>(byte[] buf) where T : class
        {
            T tobj = null;
            if (buf == null)
            {
                return tobj;
            }
            using (MemoryStream fs = new MemoryStream(buf))
            {
                //反序列化,并强制类型转换
                fs.Position = 0;
                IFormatter fmt = new BinaryFormatter();
                // Unlike the file overload, this cast throws when the stored object is not a T.
                tobj = (T)fmt.Deserialize(fs);
            }
            return tobj;
        }

        #endregion
    }


    /// <summary>
    /// All members are static per closed generic type, and each call builds a new
    /// DataContractSerializer for TPacketType.
    /// </summary>
    public class DataContractSerializeHelper<TPacketType> where TPacketType : class
    {

        public static System.IO.Stream ToStream(TPacketType obj)
        {
            var instance = new DataContractSerializer(typeof(TPacketType));
            System.IO.MemoryStream stream = new System.IO.MemoryStream();
            instance.WriteObject(stream, obj);
            // The stream is returned at position 0, ready for reading, and the caller owns and
            // disposes it.
            stream.Seek(0, System.IO.SeekOrigin.Begin);
            return stream;
        }

        public static TPacketType DeserializeFromStream(System.IO.Stream stream)
        {
            DataContractSerializer serializer = new DataContractSerializer(typeof(TPacketType));
            TPacketType loadedObject = (TPacketType)serializer.ReadObject(stream);
            // The stream passed in is closed here, so the caller cannot read from it afterwards.
            stream.Close();
            return loadedObject;
        }

        /// <summary>
        /// 装
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static byte[] Pack(TPacketType obj)
        {
            // A null object gives a null buffer, which UnPack turns back into null.
            if (obj == null)
            {
                return null;
            }
            using (MemoryStream ms = new MemoryStream())
            {
                DataContractSerializer su = new DataContractSerializer(typeof(TPacketType));
                su.WriteObject(ms, obj);
                ms.Position = 0;
                byte[] result = new byte[ms.Length];
                ms.Read(result, 0, result.Length);
                ms.Close();
                return result;
            }
        }

        /// <summary>
        /// 拆
        /// </summary>
        /// <param name="buf"></param>
        /// <returns></returns>
        public static TPacketType UnPack(byte[] buf)
        {
            TPacketType pachage = null;
            if (buf == null)
            {
                return pachage;
            }
            using (MemoryStream ms = new MemoryStream(buf))
            {
                ms.Position = 0;
                DataContractSerializer su = new DataContractSerializer(typeof(TPacketType));
                try
                {
                    // Any read failure, such as bytes that are not XML for TPacketType, is caught
                    // and gives null, so a caller sees the same result as for a null buffer.
                    pachage = (TPacketType)su.ReadObject(ms);
                }
                catch
                {

                }

            }
            return pachage;
        }

        /// <summary>
        /// 包装成文件
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="obj"></param>
        public static void PackToFile(string filePath, TPacketType obj)
        {
            byte[] buf = Pack(obj);
            System.IO.File.WriteAllBytes(filePath, buf);
        }

        /// <summary>
        /// 从文件里读取
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public static TPacketType UnPackFromFile(string filePath)
        {
            // A missing or unreadable file still throws here; only content that fails to
            // deserialize becomes null.
            byte[] buf = System.IO.File.ReadAllBytes(filePath);
            return UnPack(buf);
        }

        public static string PackToXML(TPacketType obj)
        {
            try
            {
                byte[] buf = Pack(obj);
                // The packed bytes are DataContractSerializer XML, decoded as UTF-8. A null obj
                // makes Pack return null, GetString then throws, and the method returns an empty
                // string.
                return System.Text.Encoding.UTF8.GetString(buf);
            }
            catch
            {
                return string.Empty;
            }
        }

        public static TPacketType UnPackFromXML(string xml)
        {
            try
            {
                // A null xml throws in GetBytes and is caught, so the method returns null.
                return UnPack(System.Text.Encoding.UTF8.GetBytes(xml));
            }
            catch
            {
                return null;
            }
        }


        public static TPacketType Clone(TPacketType obj)
        {
            // Copies through a full Pack/UnPack round trip, so the copy holds what
            // DataContractSerializer writes for TPacketType; a null or unreadable input gives
            // null.
            return UnPack(Pack(obj));
        }
    }
}
