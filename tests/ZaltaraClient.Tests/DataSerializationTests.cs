/*
 * Builds one object holding a value of each type the test puts, plus a nested array and object,
 * writes it to binary and reads it back, checking every key's type tag and value. The second test
 * cuts the binary of a small object at every shorter length and also feeds hand-built unreadable
 * bytes, expecting the codec's own error each time.
 */
using System.Collections.Generic;
using Xunit;
using Zaltara.Client.Entities.Data;
using Zaltara.Client.Serialization;

namespace Zaltara.Client.Tests
{
    public class DataSerializationTests
    {
        [Fact]
        public void EveryTypeRoundTripsWithItsExactType()
        {
            // The inner array mixes null, a short, a short string and a nested object, so it
            // checks arrays inside objects inside arrays; long.MinValue checks that the sign bit
            // survives.
            ISFSArray inner = SOLLAVOArray.NewInstance();
            inner.AddNull();
            inner.AddShort(-2);
            inner.AddShortString("in");
            ISFSObject nested = SOLLAVOObject.NewInstance();
            nested.PutLong("l", long.MinValue);
            inner.AddSOLLAVOObject(nested);

            SOLLAVOObject obj = SOLLAVOObject.NewInstance();
            obj.PutNull("n");
            obj.PutBool("b", true);
            // 200 is above 127, so this checks that the byte keeps its unsigned value.
            obj.PutByte("y", 200);
            obj.PutShort("s", -12345);
            obj.PutInt("i", int.MaxValue);
            obj.PutLong("l", 1L << 40);
            obj.PutFloat("f", 1.5f);
            obj.PutDouble("d", -2.25);
            // The é makes the encoded length differ from the character count under any multi-byte
            // encoding.
            obj.PutShortString("ss", "héllo");
            // 300 characters is more than a one-byte length can count.
            obj.PutString("st", new string('x', 300));
            // 70000 characters is above 65535, beyond any 16-bit length.
            obj.PutText("t", new string('é', 70000));
            obj.PutVector2("v2", new SOLLAVOVector2(1, 2));
            obj.PutVector3("v3", new SOLLAVOVector3(1, 2, 3));
            obj.PutBoolArray("ba", new[] { true, false });
            obj.PutByteArray("by", new byte[] { 0, 255, 7 });
            obj.PutShortArray("sa", new short[] { -1, 2 });
            obj.PutIntArray("ia", new List<int> { 3, -4 });
            obj.PutLongArray("la", new long[] { long.MaxValue });
            obj.PutFloatArray("fa", new[] { 0.5f });
            obj.PutDoubleArray("da", new[] { 0.25 });
            obj.PutShortStringArray("ssa", new[] { "a", "" });
            obj.PutStringArray("sta", new[] { "b" });
            obj.PutVector2Array("v2a", new[] { new SOLLAVOVector2(5, 6) });
            obj.PutVector3Array("v3a", new[] { new SOLLAVOVector3(7, 8, 9) });
            obj.PutSOLLAVOArray("arr", inner);
            // The position goes in through the generic Put as Vec3D.ToArray's value and comes back
            // through GetData and Vec3D.FromArray at the end.
            obj.Put("pos", new Vec3D(1, 2, 3).ToArray());

            SOLLAVOObject back = SOLLAVOObject.NewFromBinaryData(obj.ToBinary());

            // Equal sizes plus equal type tags per key catch a value that reads back right under a
            // different, wider type.
            Assert.Equal(obj.Size(), back.Size());
            foreach (string key in obj.GetKeys())
                Assert.Equal(obj.GetData(key).Type, back.GetData(key).Type);
            Assert.True(back.IsNull("n"));
            Assert.True(back.GetBool("b"));
            Assert.Equal((byte) 200, back.GetByte("y"));
            Assert.Equal((short) -12345, back.GetShort("s"));
            // Typed getters don't widen: a value stored as short can't be read as int.
            Assert.Throws<InvalidCastException>(() => back.GetInt("s"));
            Assert.Equal(int.MaxValue, back.GetInt("i"));
            Assert.Equal(1L << 40, back.GetLong("l"));
            Assert.Equal(1.5f, back.GetFloat("f"));
            Assert.Equal(-2.25, back.GetDouble("d"));
            Assert.Equal("héllo", back.GetShortString("ss"));
            // These two compare against the source object, since the 300 and 70000 character
            // strings are built rather than written out.
            Assert.Equal(obj.GetString("st"), back.GetString("st"));
            Assert.Equal(obj.GetText("t"), back.GetText("t"));
            Assert.Equal(new SOLLAVOVector2(1, 2), back.GetVector2("v2"));
            Assert.Equal(new SOLLAVOVector3(1, 2, 3), back.GetVector3("v3"));
            // Equal vectors hash alike, negative zero included.
            Assert.Contains(new SOLLAVOVector2(-0f, 2), new HashSet<SOLLAVOVector2> { new SOLLAVOVector2(0, 2) });
            Assert.Equal(new[] { true, false }, back.GetBoolArray("ba"));
            Assert.Equal(new byte[] { 0, 255, 7 }, back.GetByteArray("by"));
            Assert.Equal(new short[] { -1, 2 }, back.GetShortArray("sa"));
            Assert.Equal(new[] { 3, -4 }, back.GetIntArray("ia"));
            Assert.Equal(new[] { long.MaxValue }, back.GetLongArray("la"));
            Assert.Equal(new[] { 0.5f }, back.GetFloatArray("fa"));
            Assert.Equal(new[] { 0.25 }, back.GetDoubleArray("da"));
            Assert.Equal(new[] { "a", "" }, back.GetShortStringArray("ssa"));
            Assert.Equal(new[] { "b" }, back.GetStringArray("sta"));
            Assert.Equal(new[] { new SOLLAVOVector2(5, 6) }, back.GetVector2Array("v2a"));
            Assert.Equal(new[] { new SOLLAVOVector3(7, 8, 9) }, back.GetVector3Array("v3a"));

            ISFSArray arr = back.GetSOLLAVOArray("arr");
            // IsType asks for exactly SOLLAVOArray, not just some ISFSArray.
            Assert.IsType<SOLLAVOArray>(arr);
            // The four elements come back in the order they were added: null, short, short string,
            // object.
            Assert.Equal(4, arr.Size());
            Assert.True(arr.IsNull(0));
            Assert.Equal((short) -2, arr.GetShort(1));
            Assert.Equal("in", arr.GetShortString(2));
            Assert.Equal(long.MinValue, arr.GetSOLLAVOObject(3).GetLong("l"));

            Vec3D pos = Vec3D.FromArray(back.GetData("pos"));
            Assert.Equal((1f, 2f, 3f), (pos.X, pos.Y, pos.Z));
        }

        [Fact]
        public void TruncatedOrUnknownBytesRaiseTheCodecError()
        {
            SOLLAVOObject obj = SOLLAVOObject.NewInstance();
            obj.PutString("k", "value");
            obj.PutIntArray("ia", new[] { 1, 2 });
            byte[] bytes = obj.ToBinary();

            // Every prefix from empty input up to one byte short of the whole must raise
            // SOLLAVOCodecError, not another exception or a partly filled object.
            for (int len = 0; len < bytes.Length; len++)
                Assert.Throws<SOLLAVOCodecError>(() => SOLLAVOObject.NewFromBinaryData(bytes[..len]));

            // Bytes the decoder cannot read must give the same codec error as cut-off input.
            Assert.Throws<SOLLAVOCodecError>(() => SOLLAVOObject.NewFromBinaryData(new byte[] { 18, 0, 1, 0, 1, (byte) 'k', 99 }));
        }
    }
}
