/*
 * Checks SecurityHelper's AES and Rijndael encryption, SHA digests and Deflate compression against
 * fixed values and round trips. It then checks that the distance, speed, volume, weight, area and
 * time number types convert between unit names and keep the left operand's unit in sums and
 * differences. Every test stands alone. The static Key and Iv arrays are read only by the AES
 * test.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Xunit;
using Zenlanix.Standard;
using Zenlanix.Standard.Security;
using Zenlanix.Standard.Units;

namespace Tests.ZenlanixStandard;

public class SecurityAndUnitsTests
{
    /// <summary>
    /// Holds bytes 0 through 15, so the AES helpers run as AES-128.
    /// </summary>
    static readonly byte[] Key = Enumerable.Range(0, 16).Select(i => (byte)i).ToArray();
    static readonly byte[] Iv = new byte[16];

    [Fact]
    public void AesAndRijndael_EncryptKnownVectorAndRoundTrip()
    {
        // FIPS-197 C.1: with a zero IV the first CBC block is the plain AES-128 result.
        var plain = FIUtility.HexStrToBytes("00112233445566778899AABBCCDDEEFF");
        var aes = SecurityHelper.AesEncrypt(plain, Key, Iv);
        // Sixteen bytes in give two blocks out, so padding adds a whole block when the input
        // already fills one.
        Assert.Equal(32, aes.Length);
        Assert.Equal("69C4E0D86A7B0430D8CDB78070B4C55A", FIUtility.ToHex(aes.Take(16).ToArray()));
        // The Rijndael helper must produce the very same bytes, so either helper can decrypt the
        // other's output.
        Assert.Equal(aes, SecurityHelper.RijndaelEncrypt(plain, Key, Iv));
        Assert.Equal(plain, SecurityHelper.AesDecrypt(aes, Key, Iv));

        SecurityHelper.GenKeyAndIV(out var key, out var iv);
        // GenKeyAndIV gives a 32-byte key, so this round trip runs as AES-256 with a 16-byte IV.
        Assert.Equal(new[] { 32, 16 }, new[] { key.Length, iv.Length });
        var text = Encoding.UTF8.GetBytes("a secret ✓");
        var enc = SecurityHelper.RijndaelEncrypt(text, key, iv);
        // Only the first text.Length bytes are compared, because padding makes the ciphertext
        // longer than the text.
        Assert.NotEqual(text, enc.Take(text.Length));
        Assert.Equal(text, SecurityHelper.RijndaelDecrypt(enc, key, iv));
        // Decrypt takes any SymmetricAlgorithm instance, so a fresh Aes object can read what the
        // Rijndael helper wrote.
        Assert.Equal(text, SecurityHelper.Decrypt(Aes.Create(), enc, key, iv));

        // A wrong key or a cut ciphertext fails the final block (Mono throws ArgumentException, .NET CryptographicException).
        Assert.ThrowsAny<Exception>(() => SecurityHelper.AesDecrypt(aes, Enumerable.Reverse(Key).ToArray(), Iv));
        // Twenty bytes is not a multiple of the 16-byte block, so the last block is incomplete.
        Assert.ThrowsAny<Exception>(() => SecurityHelper.AesDecrypt(aes.Take(20).ToArray(), Key, Iv));
    }

    [Fact]
    public void Hashes_MatchKnownDigests()
    {
        var abc = Encoding.ASCII.GetBytes("abc");
        Assert.Equal("BA7816BF8F01CFEA414140DE5DAE2223B00361A396177A9CB410FF61F20015AD",
            FIUtility.ToHex(SecurityHelper.ComputeSHA256(abc)));
        // Only a 32-hex-digit prefix is compared, and the length check below covers the size of
        // the whole 64-byte digest.
        Assert.StartsWith("DDAF35A193617ABACC417349AE204131", FIUtility.ToHex(SecurityHelper.ComputeSHA512(abc)));
        Assert.Equal(64, SecurityHelper.ComputeSHA512(abc).Length);
    }

    [Fact]
    public void Compress_IsRawDeflateAndRoundTrips()
    {
        var data = Encoding.UTF8.GetBytes(string.Concat(Enumerable.Repeat("fleet data ", 500)));
        var packed = SecurityHelper.Compress(data);
        // 500 repeats of an 11-character string make 5500 bytes, so the packed form must be under
        // 550 bytes.
        Assert.True(packed.Length < data.Length / 10);
        Assert.Equal(data, SecurityHelper.Decompress(packed));
        // A plain DeflateStream can read the output, which shows Compress writes raw Deflate with
        // no wrapper header.
        Assert.Equal(data, FIUtility.ReadBytesFromStream(new DeflateStream(new MemoryStream(packed), CompressionMode.Decompress)));
        // Null input returns null, while empty input to Decompress returns an empty array.
        Assert.Null(SecurityHelper.Compress(null));
        Assert.Empty(SecurityHelper.Decompress(new byte[0]));
        Assert.Equal(8, SecurityHelper.CreateRandomNumber(8).Length);
    }

    [Theory]
    [InlineData("mi", 5, "m", 8046.72)]
    [InlineData("km", 1, "miles", 0.6213711922)]
    [InlineData("M", 1000, "KM", 1)]
    [InlineData("ft", 3, "m", 3000)] // unknown names are kilometres
    public void Distance_Converts(string from, double value, string to, double expected)
    {
        // The static Convert and the instance ConvertTo must agree to six decimal places. For
        // example, 5 mi at 1609.344 m per mile gives 8046.72 m, and upper-case "M" and "KM" are
        // still read.
        Assert.Equal(expected, DistanceNumber.Convert(from, value, to), 6);
        Assert.Equal(expected, new DistanceNumber(from, value).ConvertTo(to).Value, 6);
    }

    [Theory]
    [InlineData("kph", 100, "mph", 62.1371192)]
    [InlineData("m/s", 10, "km/h", 36)]
    [InlineData("mph", 60, "m/s", 26.8224)]
    [InlineData("m/s", 10, "mph", 22.3693629)]
    public void Speed_Converts(string from, double value, string to, double expected)
    {
        // For example, 60 mph is 60 × 1609.344 m / 3600 s, which is 26.8224 m/s.
        Assert.Equal(expected, new SpeedNumber(from, value).ConvertTo(to).Value, 6);
    }

    [Theory]
    [InlineData(VolumnUnits.GallonUS, 1, VolumnUnits.Litre, 3.7854118)]
    [InlineData(VolumnUnits.Litre, 4.5460919, VolumnUnits.GallonEnglish, 1)]
    [InlineData(VolumnUnits.GallonEnglish, 1, VolumnUnits.GallonUS, 1.2009504)]
    [InlineData(VolumnUnits.GallonUS, 1.2009504, VolumnUnits.GallonEnglish, 1)]
    public void Volume_Converts(VolumnUnits from, double value, VolumnUnits to, double expected)
    {
        var r = new VolumnNumber(from, value).ConvertTo(to);
        // The result carries the target unit as well as the converted value.
        Assert.Equal(to, r.Unit);
        Assert.Equal(expected, r.Value, 6);
    }

    [Theory]
    [InlineData("t", 2, "kg", 2000)]
    [InlineData("kg", 1, "lb", 2.2046226)]
    [InlineData("ton", 1, "lb", 2000)] // "ton" is the short ton
    [InlineData("lb", 2204.6226218, "t", 1)]
    [InlineData("tonne", 1, "ton", 1.1023113)]
    [InlineData("kilo grams", 3, "kg", 3)]
    public void Weight_Converts(string from, double value, string to, double expected)
    {
        // "kilo grams", with a space, must be read as kilograms. Also, 2204.6226218 lb comes back
        // as exactly one tonne to six places.
        Assert.Equal(expected, new WeightNumber(from, value).ConvertTo(to).Value, 6);
    }

    [Theory]
    [InlineData("ha", 3, "ac", 7.4131614)]
    [InlineData("sq. mi", 1, "ac", 640)]
    [InlineData("km2", 1, "m2", 1000000)]
    [InlineData("ac", 1, "m²", 4046.8564224)]
    [InlineData("sq ft", 5, "ha", 0.0005)] // unknown names are square metres
    public void Area_Converts(string from, double value, string to, double expected)
    {
        // One hectare is 10000 m², so the fallback case gives 5 / 10000 = 0.0005 ha.
        Assert.Equal(expected, new AreaNumber(from, value).ConvertTo(to).Value, 6);
    }

    [Theory]
    [InlineData("h", 1.5, "min", 90)]
    [InlineData("s", 5400, "hour", 1.5)]
    [InlineData("min", 2, "sec", 120)]
    [InlineData("", 2, "m", 120)]
    public void Time_Converts(string from, double value, string to, double expected)
    {
        // The last row expects the empty name and "m" to differ by a factor of 60.
        Assert.Equal(expected, new TimeNumber(from, value).ConvertTo(to).Value, 6);
    }

    [Fact]
    public void UnitArithmetic_KeepsTheLeftOperandsUnit()
    {
        var w = new WeightNumber(WeightUnits.Tonne, 1) + new WeightNumber("kg", 500);
        // 500 kg is turned into 0.5 t before being added, so the sum stays in tonnes.
        Assert.Equal((WeightUnits.Tonne, 1.5), (w.Unit, w.Value));
        Assert.Equal(1.5, (new DistanceNumber("km", 1) + new DistanceNumber("m", 500)).Value, 9);
        // Swapping the operands changes the result's unit: 500 m + 1 km is 1500 m.
        Assert.Equal(1500, (new DistanceNumber("m", 500) + new DistanceNumber("km", 1)).Value, 9);
        // Two hours minus 30 minutes gives 1.5, in hours.
        Assert.Equal(1.5, (new TimeNumber("h", 2) - new TimeNumber("min", 30)).Value, 9);
        Assert.Equal(0.5, (new AreaNumber("ha", 1) - new AreaNumber("m2", 5000)).Value, 9);
        // Gallon text always means US gallons.
        var v = new VolumnNumber("gal", 2) + new VolumnNumber(VolumnUnits.Litre, 3.7854118);
        // 3.7854118 L is one US gallon, giving 2 + 1 = 3. The sum is rounded because the litre
        // figure is itself rounded.
        Assert.Equal((VolumnUnits.GallonUS, 3.0), (v.Unit, Math.Round(v.Value, 6)));
    }
}
