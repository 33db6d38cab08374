// Stand-in for Mirror's NetworkWriter / NetworkReader (Mirror): little-endian bytes; Write<T>/Read<T> use the project's Write…/Read… extension methods, as the weaver does. Written from the project's callers.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Text;
using UnityEngine;

namespace Mirror;

public class NetworkWriter
{
    byte[] buffer = new byte[64];

    public int Position;

    public void Reset() => Position = 0;

    public byte[] ToArray() => buffer.AsSpan(0, Position).ToArray();

    internal void WriteRaw(ReadOnlySpan<byte> bytes)
    {
        if (Position + bytes.Length > buffer.Length)
        {
            Array.Resize(ref buffer, Math.Max(buffer.Length * 2, Position + bytes.Length));
        }
        bytes.CopyTo(buffer.AsSpan(Position));
        Position += bytes.Length;
    }

    public void Write<T>(T value) => Serialization.Write(this, typeof(T), value);
}

public class NetworkReader
{
    readonly ArraySegment<byte> buffer;

    public int Position;

    public NetworkReader(byte[] bytes) : this(new ArraySegment<byte>(bytes))
    {
    }

    public NetworkReader(ArraySegment<byte> segment)
    {
        buffer = segment;
    }

    public int Remaining => buffer.Count - Position;

    internal ReadOnlySpan<byte> ReadRaw(int count)
    {
        if (count < 0 || count > Remaining)
        {
            throw new EndOfStreamException($"ReadBytes can't read {count} bytes because it would read past the end of the stream. Position={Position} Length={buffer.Count}");
        }
        ReadOnlySpan<byte> span = buffer.AsSpan(Position, count);
        Position += count;
        return span;
    }

    public byte[] ReadBytes(int count) => ReadRaw(count).ToArray();

    public T Read<T>() => (T)Serialization.Read(this, typeof(T));
}

public static class NetworkWriterExtensions
{
    public static void WriteByte(this NetworkWriter writer, byte value) => writer.WriteRaw(new[] { value });

    public static void WriteBool(this NetworkWriter writer, bool value) => writer.WriteByte((byte)(value ? 1 : 0));

    public static void WriteInt(this NetworkWriter writer, int value)
    {
        Span<byte> b = stackalloc byte[4];
        BinaryPrimitives.WriteInt32LittleEndian(b, value);
        writer.WriteRaw(b);
    }

    public static void WriteUInt(this NetworkWriter writer, uint value) => writer.WriteInt((int)value);

    public static void WriteLong(this NetworkWriter writer, long value)
    {
        Span<byte> b = stackalloc byte[8];
        BinaryPrimitives.WriteInt64LittleEndian(b, value);
        writer.WriteRaw(b);
    }

    public static void WriteFloat(this NetworkWriter writer, float value) => writer.WriteInt(BitConverter.SingleToInt32Bits(value));

    public static void WriteDouble(this NetworkWriter writer, double value) => writer.WriteLong(BitConverter.DoubleToInt64Bits(value));

    // Length then UTF-8 bytes; null is length -1.
    public static void WriteString(this NetworkWriter writer, string value)
    {
        if (value == null)
        {
            writer.WriteInt(-1);
            return;
        }
        byte[] bytes = Encoding.UTF8.GetBytes(value);
        writer.WriteInt(bytes.Length);
        writer.WriteRaw(bytes);
    }

    public static void WriteVector2(this NetworkWriter writer, Vector2 value)
    {
        writer.WriteFloat(value.x);
        writer.WriteFloat(value.y);
    }

    public static void WriteVector3(this NetworkWriter writer, Vector3 value)
    {
        writer.WriteFloat(value.x);
        writer.WriteFloat(value.y);
        writer.WriteFloat(value.z);
    }

    // Count then items; null is count -1.
    public static void WriteList<T>(this NetworkWriter writer, List<T> list)
    {
        writer.WriteInt(list?.Count ?? -1);
        foreach (T item in list ?? Enumerable.Empty<T>())
        {
            writer.Write(item);
        }
    }
}

public static class NetworkReaderExtensions
{
    public static byte ReadByte(this NetworkReader reader) => reader.ReadRaw(1)[0];

    public static bool ReadBool(this NetworkReader reader) => reader.ReadByte() != 0;

    public static int ReadInt(this NetworkReader reader) => BinaryPrimitives.ReadInt32LittleEndian(reader.ReadRaw(4));

    public static uint ReadUInt(this NetworkReader reader) => (uint)reader.ReadInt();

    public static long ReadLong(this NetworkReader reader) => BinaryPrimitives.ReadInt64LittleEndian(reader.ReadRaw(8));

    public static float ReadFloat(this NetworkReader reader) => BitConverter.Int32BitsToSingle(reader.ReadInt());

    public static double ReadDouble(this NetworkReader reader) => BitConverter.Int64BitsToDouble(reader.ReadLong());

    public static string ReadString(this NetworkReader reader)
    {
        int length = reader.ReadInt();
        return length < 0 ? null : Encoding.UTF8.GetString(reader.ReadRaw(length));
    }

    public static Vector2 ReadVector2(this NetworkReader reader) => new Vector2(reader.ReadFloat(), reader.ReadFloat());

    public static Vector3 ReadVector3(this NetworkReader reader) => new Vector3(reader.ReadFloat(), reader.ReadFloat(), reader.ReadFloat());

    public static List<T> ReadList<T>(this NetworkReader reader)
    {
        int count = reader.ReadInt();
        if (count < 0)
        {
            return null;
        }
        var list = new List<T>(count);
        for (int i = 0; i < count; i++)
        {
            list.Add(reader.Read<T>());
        }
        return list;
    }
}

// What the weaver would use: a static extension method Write…(this NetworkWriter, T) / Read…(this NetworkReader)
// from any loaded assembly that uses Mirror (the project's first); enums as their underlying type; networked objects by netId.
static class Serialization
{
    static readonly Dictionary<Type, MethodInfo> writers = new Dictionary<Type, MethodInfo>();
    static readonly Dictionary<Type, MethodInfo> readers = new Dictionary<Type, MethodInfo>();

    /// <summary>
    /// Writers and readers are found here at run time by reflection over the loaded assemblies,
    /// then cached by type. Mirror's weaver binds them at build time, where a missing one is a
    /// build error rather than the exception thrown below.
    /// </summary>
    public static void Write(NetworkWriter writer, Type type, object value)
    {
        MethodInfo method = Find(writers, type, true);
        if (method != null)
        {
            Call(method, writer, value);
        }
        else if (type.IsEnum)
        {
            Type underlying = Enum.GetUnderlyingType(type);
            Write(writer, underlying, Convert.ChangeType(value, underlying));
        }
        else if (type == typeof(NetworkIdentity) || type == typeof(GameObject))
        {
            NetworkIdentity identity = value as NetworkIdentity ?? (value as GameObject)?.GetComponent<NetworkIdentity>();
            writer.WriteUInt(identity != null ? identity.netId : 0);
        }
        else
        {
            throw new InvalidOperationException($"No writer found for {type}. Add a static Write…(this NetworkWriter, {type.Name}) extension method.");
        }
    }

    public static object Read(NetworkReader reader, Type type)
    {
        MethodInfo method = Find(readers, type, false);
        if (method != null)
        {
            return Call(method, reader);
        }
        if (type.IsEnum)
        {
            return Enum.ToObject(type, Read(reader, Enum.GetUnderlyingType(type)));
        }
        if (type == typeof(NetworkIdentity) || type == typeof(GameObject))
        {
            // A netId is looked up only in NetworkServer.spawned in this stub. Mirror also looks
            // in the client's spawned objects when running as a client, so a client-only read
            // finds nothing here unless the server table holds that netId.
            NetworkServer.spawned.TryGetValue(reader.ReadUInt(), out NetworkIdentity identity);
            return type == typeof(GameObject) ? (identity != null ? identity.gameObject : null) : identity;
        }
        throw new InvalidOperationException($"No reader found for {type}. Add a static Read…(this NetworkReader) extension method returning {type.Name}.");
    }

    static object Call(MethodInfo method, params object[] args)
    {
        try
        {
            return method.Invoke(null, args);
        }
        catch (TargetInvocationException e)
        {
            ExceptionDispatchInfo.Capture(e.InnerException ?? e).Throw();
            throw;
        }
    }

    static MethodInfo Find(Dictionary<Type, MethodInfo> cache, Type type, bool writer)
    {
        if (cache.TryGetValue(type, out MethodInfo found))
        {
            return found;
        }
        Assembly mirror = typeof(NetworkWriter).Assembly;
        string mirrorName = mirror.GetName().Name;
        IEnumerable<Assembly> assemblies = AppDomain.CurrentDomain.GetAssemblies()
            .Where(a => a != mirror && !a.IsDynamic && a.GetReferencedAssemblies().Any(r => r.Name == mirrorName))
            .Append(mirror);
        foreach (Assembly assembly in assemblies)
        {
            Type[] types;
            try
            {
                types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                types = e.Types.Where(t => t != null).ToArray();
            }
            found = types.Where(t => t.IsAbstract && t.IsSealed && !t.IsGenericTypeDefinition)
                .SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                .FirstOrDefault(m => !m.IsGenericMethodDefinition && m.IsDefined(typeof(ExtensionAttribute)) && Matches(m, type, writer));
            if (found != null)
            {
                break;
            }
        }
        return cache[type] = found;
    }

    static bool Matches(MethodInfo m, Type type, bool writer)
    {
        ParameterInfo[] ps = m.GetParameters();
        return writer
            ? ps.Length == 2 && ps[0].ParameterType == typeof(NetworkWriter) && ps[1].ParameterType == type && m.ReturnType == typeof(void)
            : ps.Length == 1 && ps[0].ParameterType == typeof(NetworkReader) && m.ReturnType == type;
    }
}
