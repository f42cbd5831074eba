// Stand-in for Mech3DotNet.Zbd, the archive readers. The native library decodes the binary .zbd; this stand-in reads
// instead a JSON rendition stored under the archive's own file name (the stand-in's types, field by field, see
// Exchange.Deserializer). A missing or unreadable archive throws: FileNotFoundException, or InvalidDataException.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using Mech3DotNet.Exchange;
using Mech3DotNet.Reader.Structs;
using Mech3DotNet.Types.Anim;
using Mech3DotNet.Types.Gamez;
using Mech3DotNet.Types.Gamez.Materials;
using Mech3DotNet.Types.Gamez.Mechlib;
using Mech3DotNet.Types.Motion;

namespace Mech3DotNet.Zbd
{
    internal static class Rendition
    {
        public static JsonDocument Open(string path)
        {
            if (string.IsNullOrEmpty(path)) throw new ArgumentException("No archive path given");
            if (!File.Exists(path)) throw new FileNotFoundException("Archive not found: " + path, path);
            string text = File.ReadAllText(path);
            try { return Deserializer.Parse(text); }
            catch (InvalidDataException e) { throw new InvalidDataException(path + ": " + e.Message, e); }
        }

        public static T Read<T>(string path, GameType? game = null)
        {
            // The document is disposed when this block ends, so the whole typed result is built
            // from root inside it.
            using (JsonDocument doc = Open(path))
            {
                JsonElement root = doc.RootElement;
                // Only the gamez and mechlib readers pass a game. Anim, motion and texture
                // renditions are read without looking at a "game" field. For example, GameZPm.Read
                // on a rendition whose "game" is "MW" throws InvalidDataException naming both
                // games.
                if (game.HasValue)
                {
                    JsonElement g;
                    if (root.ValueKind != JsonValueKind.Object || !root.TryGetProperty("game", out g) || g.ValueKind != JsonValueKind.String)
                        throw new InvalidDataException(path + ": not a " + game.Value + " archive (no \"game\")");
                    if (g.GetString() != game.Value.ToString())
                        throw new InvalidDataException(path + ": a " + g.GetString() + " archive, not " + game.Value);
                }
                // An I/O error passes through unchanged. Any other failure while building T is
                // rethrown as InvalidDataException prefixed with the path.
                try { return (T)new Deserializer(root).Read(typeof(T)); }
                catch (Exception e) when (!(e is IOException)) { throw new InvalidDataException(path + ": " + e.Message, e); }
            }
        }
    }

    public static class AnimMw
    {
        public static Dictionary<string, AnimDef> ReadAsDict(string path) { return Rendition.Read<Dictionary<string, AnimDef>>(path); }
    }

    public static class GameZMw
    {
        public static GameZDataMw Read(string path) { return Rendition.Read<GameZDataMw>(path, GameType.MW); }
    }

    public static class GameZPm
    {
        public static GameZDataPm Read(string path) { return Rendition.Read<GameZDataPm>(path, GameType.PM); }
    }

    public static class GameZRc
    {
        public static GameZDataRc Read(string path) { return Rendition.Read<GameZDataRc>(path, GameType.RC); }
    }

    // Rotation and translation are read as TQ and TV through Exchange's converters (Options.DefaultConverters).
    public static class MotionMw
    {
        public static Dictionary<string, Motion<TQ, TV>> ReadAsDict<TQ, TV>(string path) { return Rendition.Read<Dictionary<string, Motion<TQ, TV>>>(path); }
    }

    public static class MotionPm
    {
        public static Dictionary<string, Motion<TQ, TV>> ReadAsDict<TQ, TV>(string path) { return Rendition.Read<Dictionary<string, Motion<TQ, TV>>>(path); }
    }

    public sealed class MechlibArchiveMw
    {
        public GameType game;
        public List<Material> materials;
        public Dictionary<string, ModelMw> models;

        public static MechlibArchiveMw Read(string path) { return Rendition.Read<MechlibArchiveMw>(path, GameType.MW); }
    }

    public sealed class MechlibArchivePm
    {
        public GameType game;
        public List<Material> materials;
        public Dictionary<string, ModelPm> models;

        public static MechlibArchivePm Read(string path) { return Rendition.Read<MechlibArchivePm>(path, GameType.PM); }
    }

    // A texture archive (rimage.zbd, rmechtex.zbd, a world's rtexture.zbd): each texture's name, size and alpha; no pixels.
    public enum TextureAlpha { None, Simple, Full }
    public sealed class TextureInfo { public string name; public int width; public int height; public TextureAlpha alpha; }
    public sealed class TextureArchive
    {
        public List<TextureInfo> textures = new List<TextureInfo>();
        public static TextureArchive Read(string path) { return Rendition.Read<TextureArchive>(path); }
    }

    // A reader archive: entry name -> the entry's JSON text. GetSatMaps reads the entry named "satmaps" (any folder or extension).
    public abstract class ReaderArchive
    {
        public Dictionary<string, string> entries = new Dictionary<string, string>();
        string path;

        internal void Load(string path)
        {
            this.path = path;
            using (JsonDocument doc = Rendition.Open(path))
            {
                if (doc.RootElement.ValueKind != JsonValueKind.Object)
                    throw new InvalidDataException(path + ": a reader archive is an object of entry name -> entry");
                // If a name is repeated, the indexer keeps the last entry's text.
                foreach (JsonProperty p in doc.RootElement.EnumerateObject()) entries[p.Name] = p.Value.GetRawText();
            }
        }

        public List<SatMap> GetSatMaps()
        {
            foreach (KeyValuePair<string, string> e in entries)
                if (Path.GetFileNameWithoutExtension(e.Key.Replace('\\', '/')).Equals("satmaps", StringComparison.OrdinalIgnoreCase))
                {
                    try { return Deserializer.Deserialize<List<SatMap>>(e.Value); }
                    catch (Exception x) when (!(x is IOException)) { throw new InvalidDataException(path + ": " + e.Key + ": " + x.Message, x); }
                }
            // When no entry matches, the result is an empty list rather than an error. When
            // several match, the first one enumerated is returned.
            return new List<SatMap>();
        }
    }

    public sealed class ReaderArchiveMw : ReaderArchive
    {
        public static ReaderArchiveMw Read(string path) { ReaderArchiveMw r = new ReaderArchiveMw(); r.Load(path); return r; }
    }

    public sealed class ReaderArchivePm : ReaderArchive
    {
        public static ReaderArchivePm Read(string path) { ReaderArchivePm r = new ReaderArchivePm(); r.Load(path); return r; }
    }

    public sealed class ReaderArchiveRc : ReaderArchive
    {
        public static ReaderArchiveRc Read(string path) { ReaderArchiveRc r = new ReaderArchiveRc(); r.Load(path); return r; }
    }
}
