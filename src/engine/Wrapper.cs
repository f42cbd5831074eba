using System.Collections.Generic;
using System.IO;
using Mech3DotNet;
using Mech3DotNet.Zbd;

namespace Mech3AxInterop
{
    // The game's own access to reader archives (reader.zbd, a mission's .zbd): their entries as JSON text, read
    // through Mech3DotNet's ReaderArchive. A missing or unreadable archive throws, as the reader does.
    public static class Wrapper
    {
        public class RawDataBlock
        {
            // the entry's file name without folder and extension: "fonts", "dfn_madcat", "net_...", "aiTurrets"
            public string onlyFileName;
            public string dataAsText;
        }

        public static RawDataBlock[] ReaderMain(string zbdPath, GameType game = GameType.MW)
        {
            ReaderArchive archive;
            switch (game)
            {
                case GameType.PM:
                    archive = ReaderArchivePm.Read(zbdPath);
                    break;
                case GameType.RC:
                    archive = ReaderArchiveRc.Read(zbdPath);
                    break;
                default:
                    archive = ReaderArchiveMw.Read(zbdPath);
                    break;
            }

            List<RawDataBlock> blocks = new List<RawDataBlock>();
            foreach (KeyValuePair<string, string> entry in archive.entries)
            {
                blocks.Add(new RawDataBlock
                {
                    onlyFileName = Path.GetFileNameWithoutExtension(entry.Key.Replace('\\', '/')),
                    dataAsText = entry.Value
                });
            }
            return blocks.ToArray();
        }

        public static RawDataBlock GetBlockEntry(RawDataBlock[] blocks, string name)
        {
            foreach (RawDataBlock block in blocks)
            {
                if (block.onlyFileName == name)
                {
                    return block;
                }
            }
            return null;
        }
    }
}
