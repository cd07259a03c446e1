/*
 * Exercises VideoInfo's JSON record and MetadataManager's storage of it as an MP4 comment. It
 * covers writing and reading the comment, serialising and parsing, the HasMetaInfo rules for each
 * TimeFromMode, and the file checks that combine reading the comment with those rules. Tests that
 * touch files work on fresh copies of a tiny MP4 kept beside the test assembly, so no write alters
 * the shared file.
 */
using System.Security.Cryptography;
using System.Text.Json;
using Obritra.VideoEnums;
using Xunit;

namespace Obritra.VideoEnums.Tests;

public class VideoEnumsTests
{
    /// <summary>A fresh copy of the tiny MP4 (ftyp, moov with mvhd, empty mdat) at a temp path.</summary>
    internal static string CopyOfTinyMp4(string? comment = null)
    {
        // A GUID name gives every call its own file, so tests can write at the same time without
        // clashing.
        string path = Path.Combine(Path.GetTempPath(), $"{Guid.NewGuid()}.mp4");
        File.Copy(Path.Combine(AppContext.BaseDirectory, "tiny.mp4"), path);
        // The write is asserted here, so a failing writer stops the test at this point instead of
        // surfacing later as a missing comment.
        if (comment != null)
            Assert.True(MetadataManager.WriteJsonComment(path, comment));
        return path;
    }

    /// <summary>
    /// Good gives the smallest record that passes HasMetaInfo for FromVideoStart, as the first
    /// assertion in the HasMetaInfo test shows.
    /// </summary>
    static VideoInfo Good(TimeFromMode mode = TimeFromMode.FromVideoStart) =>
        new() { Filename = "race1.mp4", TimeFrom = mode };

    [Fact]
    public void WriteThenReadJsonComment_GivesTheSameJson_AndFailsOnNonMp4OrMissing()
    {
        string path = CopyOfTinyMp4();
        string json = Good().ToJson();
        Assert.True(MetadataManager.WriteJsonComment(path, json));
        // Reading gives back exactly the string that was written, character for character.
        Assert.Equal(json, MetadataManager.ReadJsonComment(path));

        string text = Path.GetTempFileName();
        File.WriteAllText(text, "not a video");
        // For a plain text file and for a path that does not exist, writing reports false and
        // reading gives null; neither throws.
        Assert.False(MetadataManager.WriteJsonComment(text, json));
        Assert.Null(MetadataManager.ReadJsonComment(text));
        string missing = Path.Combine(Path.GetTempPath(), $"{Guid.NewGuid()}.mp4");
        Assert.False(MetadataManager.WriteJsonComment(missing, json));
        Assert.Null(MetadataManager.ReadJsonComment(missing));
    }

    [Fact]
    public void ToJson_LeavesOutNullsAndEmptyStrings_AndCreateFromJsonReadsItBack()
    {
        var vi = Good();
        // An empty string is left out of the JSON in the same way as a null.
        vi.VideoPath = "";
        string json = vi.ToJson();
        Assert.DoesNotContain("VideoPath", json);
        Assert.DoesNotContain("GunTime", json);
        Assert.DoesNotContain("Checksum", json);

        // Whitespace around the braces is tolerated when the record is parsed back.
        var back = VideoInfo.CreateFromJson("  " + json + "\n");
        Assert.Equal(vi.EventId, back.EventId);
        Assert.Equal("race1.mp4", back.Filename);
    }

    [Fact]
    public void CreateFromJson_NullWithoutBraces_ThrowsOnBracedNonJson()
    {
        // Text without braces, including blank text, gives null, while braced text that is not
        // JSON throws. That makes the presence of braces what separates a null result from an
        // exception.
        Assert.Null(VideoInfo.CreateFromJson("\"Filename\": \"x\""));
        Assert.Null(VideoInfo.CreateFromJson("   "));
        Assert.Throws<JsonException>(() => VideoInfo.CreateFromJson("{ not json }"));
    }

    [Fact]
    public void HasMetaInfo_RejectsEmptyFilenameOutOfRangeTimeFromAndTextThatIsNotJson()
    {
        Assert.True(Good().HasMetaInfo());
        Assert.False(new VideoInfo { Filename = "" }.HasMetaInfo());
        // Casts to values outside TimeFromMode, above or below its range, fail the check.
        Assert.False(Good((TimeFromMode)7).HasMetaInfo());
        Assert.False(Good((TimeFromMode)(-1)).HasMetaInfo());
        // HasMetaIfo works on raw JSON text. A TimeFrom of 1 passes and 7 fails, and both
        // unparsable text and null give false rather than an exception.
        Assert.False(VideoInfo.HasMetaIfo("{\"Filename\":\"a.mp4\",\"TimeFrom\":7}"));
        Assert.True(VideoInfo.HasMetaIfo("{\"Filename\":\"a.mp4\",\"TimeFrom\":1}"));
        Assert.False(VideoInfo.HasMetaIfo("{ not json }"));
        Assert.False(VideoInfo.HasMetaIfo(null!));
    }

    [Fact]
    public void HasMetaInfo_ChecksDetectModeOnlyForGunFlash()
    {
        // DetectMode is range-checked only for FromGunFlash; the same out-of-range 3 passes under
        // FromGunSound below.
        var flash = Good(TimeFromMode.FromGunFlash);
        flash.DetectMode = (VideoDetectMode)3;
        Assert.False(flash.HasMetaInfo());
        flash.DetectMode = (VideoDetectMode)(-1);
        Assert.False(flash.HasMetaInfo());
        flash.DetectMode = VideoDetectMode.FromMotionDetector;
        Assert.True(flash.HasMetaInfo());

        var sound = Good(TimeFromMode.FromGunSound);
        sound.DetectMode = (VideoDetectMode)3;
        Assert.True(sound.HasMetaInfo());
    }

    [Fact]
    public void HasMetaInfo_WallClockNeedsVideoStartAndGunTime()
    {
        // A wall-clock record needs both VideoStart and GunTime, and DateTime.MinValue in either
        // counts as not set.
        var vi = Good(TimeFromMode.WallClockSelect);
        Assert.False(vi.HasMetaInfo());
        vi.VideoStart = DateTime.Now;
        vi.GunTime = DateTime.MinValue;
        Assert.False(vi.HasMetaInfo());
        vi.GunTime = DateTime.Now;
        Assert.True(vi.HasMetaInfo());
        vi.VideoStart = DateTime.MinValue;
        Assert.False(vi.HasMetaInfo());
    }

    [Fact]
    public void MinimalTestAndCheck4MetaInfo_OnWrittenMp4s()
    {
        // MinimalTest only needs a readable comment record, while Check4MetaInfo also applies
        // HasMetaInfo. Of the four files, only the rule-breaking copy gets different answers from
        // the two checks.
        string good = CopyOfTinyMp4(Good().ToJson());
        Assert.True(VideoInfo.MinimalTest(good));
        Assert.True(VideoInfo.Check4MetaInfo(good));

        string missing = Path.Combine(Path.GetTempPath(), $"{Guid.NewGuid()}.mp4");
        Assert.False(VideoInfo.MinimalTest(missing));
        Assert.False(VideoInfo.Check4MetaInfo(missing));

        string noComment = CopyOfTinyMp4();
        Assert.False(VideoInfo.MinimalTest(noComment));
        Assert.False(VideoInfo.Check4MetaInfo(noComment));

        string failsRules = CopyOfTinyMp4(Good((TimeFromMode)7).ToJson());
        Assert.True(VideoInfo.MinimalTest(failsRules));
        Assert.False(VideoInfo.Check4MetaInfo(failsRules));
    }

    [Fact]
    public void GetCheckSum_IsSha256OfVideoPath_OrZerosWhenUnreadable()
    {
        // The checksum is the SHA-256 of the bytes of the file at VideoPath, stored in Checksum.
        var vi = Good();
        vi.VideoPath = CopyOfTinyMp4();
        vi.GetCheckSum();
        Assert.Equal(SHA256.HashData(File.ReadAllBytes(vi.VideoPath)), vi.Checksum);

        // When the path cannot be read, Checksum becomes 32 zero bytes, the length of a SHA-256
        // digest, rather than null or an exception.
        vi.VideoPath = Path.Combine(Path.GetTempPath(), $"{Guid.NewGuid()}.mp4");
        vi.GetCheckSum();
        Assert.Equal(new byte[32], vi.Checksum);
    }
}
