// Stand-in for the Mirror networking library's serialization: NetworkWriter and NetworkReader write the
// built-in types, lists and arrays, and every other type through the project's own
// WriteX(this NetworkWriter, T) / ReadX(this NetworkReader) extension methods, found by their types;
// other structs and classes (messages) are their public fields in order. What goes to
// the project's methods has a null flag before it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Mirror
{
    public class NetworkWriter
    {
        readonly MemoryStream stream = new MemoryStream();
        readonly BinaryWriter writer;

        public NetworkWriter()
        {
            writer = new BinaryWriter(stream, Encoding.UTF8, true);
        }

        public byte[] ToArray()
        {
            writer.Flush();
            return stream.ToArray();
        }

        public void WriteInt(int value) => writer.Write(value);
        public void WriteLong(long value) => writer.Write(value);
        public void WriteBool(bool value) => writer.Write(value);
        public void WriteFloat(float value) => writer.Write(value);
        public void WriteUInt(uint value) => writer.Write(value);
        public void WriteBytes(byte[] value)
        {
            WriteInt(value.Length);
            writer.Write(value);
        }

        public void WriteString(string value)
        {
            WriteBool(value != null);
            if (value != null)
            {
                writer.Write(value);
            }
        }

        public void WriteList<T>(List<T> list)
        {
            if (list == null)
            {
                WriteInt(-1);
                return;
            }
            WriteInt(list.Count);
            foreach (T item in list)
            {
                Write(item);
            }
        }

        public void Write<T>(T value)
        {
            Serializers.Write(this, typeof(T), value);
        }
    }

    public class NetworkReader
    {
        readonly BinaryReader reader;

        public NetworkReader(byte[] bytes)
        {
            reader = new BinaryReader(new MemoryStream(bytes), Encoding.UTF8);
        }

        public int ReadInt() => reader.ReadInt32();
        public long ReadLong() => reader.ReadInt64();
        public bool ReadBool() => reader.ReadBoolean();
        public float ReadFloat() => reader.ReadSingle();
        public uint ReadUInt() => reader.ReadUInt32();
        public byte[] ReadBytes() => reader.ReadBytes(ReadInt());

        public string ReadString()
        {
            return ReadBool() ? reader.ReadString() : null;
        }

        public List<T> ReadList<T>()
        {
            int count = ReadInt();
            if (count < 0)
            {
                return null;
            }
            List<T> list = new List<T>(count);
            for (int i = 0; i < count; i++)
            {
                list.Add(Read<T>());
            }
            return list;
        }

        public T Read<T>()
        {
            return (T)Serializers.Read(this, typeof(T));
        }
    }

    /// <summary>
    /// Finds the writer and reader for a type: the built-ins, the project's extension methods, then
    /// lists, arrays and public fields in order.
    /// </summary>
    static class Serializers
    {
        static readonly Dictionary<Type, MethodInfo> writers = new Dictionary<Type, MethodInfo>();
        static readonly Dictionary<Type, MethodInfo> readers = new Dictionary<Type, MethodInfo>();
        static bool scanned;

        /// <summary>
        /// Serializers are found by reflection at run time here; Mirror's Weaver generates them
        /// when the project is compiled.
        /// </summary>
        static void Scan()
        {
            if (scanned)
            {
                return;
            }
            scanned = true;
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (assembly.IsDynamic || assembly.FullName.StartsWith("System") || assembly.FullName.StartsWith("Microsoft"))
                {
                    continue;
                }
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = e.Types.Where(t => t != null).ToArray();
                }
                foreach (Type t in types.Where(t => t.IsAbstract && t.IsSealed))
                {
                    foreach (MethodInfo m in t.GetMethods(BindingFlags.Static | BindingFlags.Public))
                    {
                        ParameterInfo[] ps = m.GetParameters();
                        if (m.IsGenericMethodDefinition)
                        {
                            continue;
                        }
                        if (ps.Length == 2 && ps[0].ParameterType == typeof(NetworkWriter) && m.ReturnType == typeof(void))
                        {
                            writers.TryAdd(ps[1].ParameterType, m);
                        }
                        else if (ps.Length == 1 && ps[0].ParameterType == typeof(NetworkReader) && m.ReturnType != typeof(void))
                        {
                            readers.TryAdd(m.ReturnType, m);
                        }
                    }
                }
            }
        }

        public static void Write(NetworkWriter w, Type type, object value)
        {
            Scan();
            if (type == typeof(int)) w.WriteInt((int)value);
            else if (type == typeof(long)) w.WriteLong((long)value);
            else if (type == typeof(bool)) w.WriteBool((bool)value);
            else if (type == typeof(float)) w.WriteFloat((float)value);
            else if (type == typeof(uint)) w.WriteUInt((uint)value);
            else if (type == typeof(string)) w.WriteString((string)value);
            else if (type.IsEnum) w.WriteInt(Convert.ToInt32(value));
            else if (writers.TryGetValue(type, out MethodInfo m))
            {
                // The null flag is stub-only: Mirror passes the value straight to the project's
                // writer, which handles null itself, so the bytes here differ from Mirror's.
                w.WriteBool(value != null);
                if (value != null)
                {
                    m.Invoke(null, new[] { w, value });
                }
            }
            else if (type.IsArray)
            {
                Array a = (Array)value;
                w.WriteInt(a == null ? -1 : a.Length);
                for (int i = 0; a != null && i < a.Length; i++)
                {
                    Write(w, type.GetElementType(), a.GetValue(i));
                }
            }
            else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList list = (IList)value;
                w.WriteInt(list == null ? -1 : list.Count);
                for (int i = 0; list != null && i < list.Count; i++)
                {
                    Write(w, type.GetGenericArguments()[0], list[i]);
                }
            }
            else
            {
                if (!type.IsValueType)
                {
                    w.WriteBool(value != null);
                    if (value == null)
                    {
                        return;
                    }
                }
                foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public))
                {
                    Write(w, f.FieldType, f.GetValue(value));
                }
            }
        }

        public static object Read(NetworkReader r, Type type)
        {
            Scan();
            if (type == typeof(int)) return r.ReadInt();
            if (type == typeof(long)) return r.ReadLong();
            if (type == typeof(bool)) return r.ReadBool();
            if (type == typeof(float)) return r.ReadFloat();
            if (type == typeof(uint)) return r.ReadUInt();
            if (type == typeof(string)) return r.ReadString();
            // Enums are always read and written as four-byte ints here; Mirror uses the enum's
            // underlying type.
            if (type.IsEnum) return Enum.ToObject(type, r.ReadInt());
            if (readers.TryGetValue(type, out MethodInfo m)) return r.ReadBool() ? m.Invoke(null, new object[] { r }) : null;
            if (type.IsArray)
            {
                int n = r.ReadInt();
                if (n < 0)
                {
                    return null;
                }
                Array a = Array.CreateInstance(type.GetElementType(), n);
                for (int i = 0; i < n; i++)
                {
                    a.SetValue(Read(r, type.GetElementType()), i);
                }
                return a;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                int n = r.ReadInt();
                if (n < 0)
                {
                    return null;
                }
                IList list = (IList)Activator.CreateInstance(type);
                for (int i = 0; i < n; i++)
                {
                    list.Add(Read(r, type.GetGenericArguments()[0]));
                }
                return list;
            }
            if (!type.IsValueType && !r.ReadBool())
            {
                return null;
            }
            object value = Activator.CreateInstance(type);
            foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public))
            {
                f.SetValue(value, Read(r, f.FieldType));
            }
            return value;
        }
    }
}
