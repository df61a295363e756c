using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using TELREVIO.Core;
using TELREVIO.Manager.Structure;

namespace PelneTia.Models
{
    /// <summary>
    /// The playlist on the blade: Read Pictures and Write Pictures of the Hardware menu and the
    /// main toolbar. Both run on the UI thread, keep the window busy meanwhile and report their
    /// steps and errors in the status bar.
    /// </summary>
    public partial class PlaylistEditor
    {
        /// <summary>
        /// The link speed the blade is opened with (as the project settings dialog does).
        /// </summary>
        const uint DEVICE_BAUD_RATE = 2000000u;

        /// <summary>
        /// Reads the PAT and the playlist chain from the blade and appends its clips to the
        /// playlist; the first of them becomes the actual clip. Pictures the project does not hold
        /// yet (by name) are decoded and added to the editor's frames.
        /// </summary>
        public void ReadPlaylist()
        {
            this.SetBusy(true);
            try
            {
                using (RS232Device device = new RS232Device(DEVICE_BAUD_RATE))
                {
                    MessageManager.Instance.SetMessage(Strings.msgReadingPlaylist);
                    Project.DoEvents();
                    DeviceInfo info = device.GetInfo();
                    if (!this.IsProjectPlatform(info))
                    {
                        return;
                    }

                    Memory memory = new Memory(device, this.Project);
                    memory.ReadPAT();
                    List<Clip> clips = memory.ReadPlaylist(info.RotateDirection);
                    if (clips.Count == 0)
                    {
                        MessageManager.Instance.SetMessage(Strings.hardwareNoPlaylistFound);
                        return;
                    }

                    foreach (Clip clip in clips)
                    {
                        this.addClip(clip, this.Clip.Count);
                    }
                    // Shown as after Open: the first clip read is the one in the clip editor.
                    this.ActualClip = clips[0];
                    this.ActualListOfFrames = clips[0].ListOfFrames;
                    MessageManager.Instance.SetMessage(Strings.hardwareFinished);
                }
            }
            catch (Exception ex)
            {
                MessageManager.Instance.SetMessage(Strings.error + ": " + ex.Message);
            }
            finally
            {
                this.SetBusy(false);
            }
        }

        /// <summary>
        /// Writes the clips to the blade. Each picture the clips use is stored once, under its
        /// name (PictureHashCode): one already on the blade with the same CRC is left as it is, a
        /// changed one is written over its old place, a new one takes a free PAT entry. Then the
        /// PAT and the playlist chain (the records Memory.ReadPlaylist decodes) are written. All of
        /// it happens inside a PAT write session, which is closed again whatever happens.
        /// </summary>
        public void WritePlaylist()
        {
            if (!this.Clip.Any(clip => clip.ListOfFrames.Count > 0))
            {
                MessageManager.Instance.SetMessage(Strings.errWriteFramesEmpty);
                return;
            }

            this.SetBusy(true);
            try
            {
                MessageManager.Instance.SetMessage(Strings.hadrwarePreparingData);
                Project.DoEvents();
                // The device bytes of a picture are its ring preview, so pending previews are
                // finished first, and frames that have none yet are rendered.
                this.Project.CheckFramesPreview();
                this.CreateMissingPreviews();

                using (RS232Device device = new RS232Device(DEVICE_BAUD_RATE))
                {
                    DeviceInfo info = device.GetInfo();
                    if (!this.IsProjectPlatform(info))
                    {
                        return;
                    }

                    Dictionary<int, byte[]> pictures = this.GetPicturesData(info.RotateDirection);

                    Memory memory = new Memory(device, this.Project);
                    memory.ReadPAT();
                    if (!memory.startOfWriting(Memory.CONFIG_PAT_OPEN))
                    {
                        MessageManager.Instance.SetMessage(Strings.hardwareConfigurationByte);
                        return;
                    }
                    try
                    {
                        Dictionary<int, int> patIndexes = this.WritePictures(memory, pictures);

                        memory.ListOfPicturesInPlaylist = pictures.Keys.ToList();
                        memory.WritePatTableData();

                        MessageManager.Instance.SetMessage(Strings.hardwareWritingPlaylist);
                        Project.DoEvents();
                        memory.deletePlaylistData();
                        memory.WritePlaylistData(Memory.PLAYLIST_START_ADDRESS, this.GetPlaylistData(patIndexes));
                    }
                    finally
                    {
                        memory.startOfWriting(Memory.CONFIG_PAT_CLOSED);
                    }
                    MessageManager.Instance.SetMessage(Strings.hardwareFinished);
                }
            }
            catch (Exception ex)
            {
                MessageManager.Instance.SetMessage(Strings.error + ": " + ex.Message);
            }
            finally
            {
                this.SetBusy(false);
            }
        }

        private void SetBusy(bool busy)
        {
            if (this.BusyIndicator != null)
            {
                this.BusyIndicator.IsBusy = busy;
            }
        }

        /// <summary>
        /// Pictures are laid out for the project's blade, so a blade of another platform is
        /// refused.
        /// </summary>
        private bool IsProjectPlatform(DeviceInfo info)
        {
            if (info.HWPlatformID != this.Project.Settings.Device.Platform.PlatformId)
            {
                MessageManager.Instance.SetMessage(Strings.hardwareWrongPlatformId);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Renders the preview of every clip frame that has no device bytes yet (a clip frame
        /// shares its preview with its editor frame) and waits, pumping the dispatcher, until all
        /// of them have reported back.
        /// </summary>
        private void CreateMissingPreviews()
        {
            List<PictureFrame> frames = this.Clip.SelectMany(clip => clip.ListOfFrames)
                .Where(frame => frame.PreviewFrame.RawData == null)
                .GroupBy(frame => frame.PreviewFrame)
                .Select(group => group.First())
                .ToList();
            int left = frames.Count;
            foreach (PictureFrame frame in frames)
            {
                frame.CreatePreview((status) => Interlocked.Decrement(ref left));
            }
            while (Volatile.Read(ref left) > 0)
            {
                Project.DoEvents();
                Thread.Sleep(50);
            }
        }

        /// <summary>
        /// The device bytes of every picture the clips use, by picture name, in order of first use.
        /// They are the ring preview of the frame: segments in turning order for a blade turning
        /// right (Up), in reversed order for one turning left, as Memory decodes them.
        /// </summary>
        private Dictionary<int, byte[]> GetPicturesData(Direction direction)
        {
            Dictionary<int, byte[]> pictures = new Dictionary<int, byte[]>();
            foreach (Clip clip in this.Clip)
            {
                foreach (PictureFrame frame in clip.ListOfFrames)
                {
                    if (pictures.ContainsKey(frame.PictureHashCode))
                    {
                        continue;
                    }
                    byte[] data = direction == Direction.RIGHT ? frame.PreviewFrame.RawData : frame.PreviewFrame.RawDataReversed;
                    if (data == null)
                    {
                        throw new InvalidOperationException(Strings.msgRenderPreview + ": " + frame.Name);
                    }
                    pictures.Add(frame.PictureHashCode, data);
                }
            }
            return pictures;
        }

        /// <summary>
        /// Gives each picture its PAT data entry (name and CRC32) and writes the pictures that are
        /// new or changed. Data picture i sits at FIRST_PICTURE_ADDRESS + (8 + i) * pictureSize,
        /// after the 8 system pictures. Returns the PAT index of every picture by name.
        /// </summary>
        private Dictionary<int, int> WritePictures(Memory memory, Dictionary<int, byte[]> pictures)
        {
            uint pictureSize = (uint)(this.Project.Settings.Columns * this.Project.Settings.Device.Platform.BytesPerSegment);
            uint startPictureAddress = Memory.FIRST_PICTURE_ADDRESS + (8 * pictureSize);
            uint sectorSize = (uint)Project.SECTOR_SIZE;

            Dictionary<int, int> patIndexes = new Dictionary<int, int>();
            SortedDictionary<uint, byte[]> sectors = new SortedDictionary<uint, byte[]>();
            int count = 0;
            foreach (KeyValuePair<int, byte[]> picture in pictures)
            {
                MessageManager.Instance.SetMessage(Strings.msgWritingPicture + " " + ++count + "/" + pictures.Count);
                Project.DoEvents();

                byte[] data = picture.Value;
                uint checkSum = RS232Device.CRC32(data, 0, data.Length);
                bool changed;
                int index = memory.CheckPictureData(picture.Key, checkSum, out changed);
                if (index < 0)
                {
                    index = this.FindFreePatIndex(memory, pictures);
                }
                patIndexes.Add(picture.Key, index);
                if (!changed)
                {
                    continue;
                }

                byte[] idName = new byte[memory.PatTable.dataPictures[index].PictureIdName.Length];
                Array.Copy(BitConverter.GetBytes(picture.Key), idName, 4);
                memory.PatTable.dataPictures[index].PictureIdName = idName;
                memory.PatTable.dataPictures[index].PictureCRC32 = BitConverter.GetBytes(checkSum);

                // The picture goes into whole sectors. A sector it fills alone is written from
                // its bytes only; one it shares with a neighbouring picture keeps the neighbour's
                // bytes read from the blade.
                uint address = startPictureAddress + (uint)index * pictureSize;
                for (uint sector = address - address % sectorSize; sector < address + pictureSize; sector += sectorSize)
                {
                    byte[] sectorData;
                    if (!sectors.TryGetValue(sector, out sectorData))
                    {
                        sectorData = sector >= address && sector + sectorSize <= address + pictureSize ? new byte[sectorSize] : memory.ReadPictureOneSector(sector);
                        sectors.Add(sector, sectorData);
                    }
                    uint from = Math.Max(address, sector);
                    uint to = Math.Min(address + pictureSize, sector + sectorSize);
                    Array.Copy(data, from - address, sectorData, from - sector, to - from);
                }
            }

            // writePictureDataToFlash joins neighbouring sectors in the order they are listed, so
            // they are handed over in ascending address order.
            if (sectors.Count > 0)
            {
                memory.writePictureDataToFlash(new Dictionary<uint, byte[]>(sectors));
            }
            return patIndexes;
        }

        /// <summary>
        /// An erased (or empty) PAT data entry, or else the entry of a picture the new playlist
        /// does not use.
        /// </summary>
        private int FindFreePatIndex(Memory memory, Dictionary<int, byte[]> pictures)
        {
            Memory.PATPICTURE[] entries = memory.PatTable.dataPictures;
            for (int i = 0; i < entries.Length; i++)
            {
                int name = BitConverter.ToInt32(entries[i].PictureIdName, 0);
                if (name == -1 || name == 0)
                {
                    return i;
                }
            }
            for (int i = 0; i < entries.Length; i++)
            {
                if (!pictures.ContainsKey(BitConverter.ToInt32(entries[i].PictureIdName, 0)))
                {
                    return i;
                }
            }
            throw new InvalidOperationException(Strings.hardwarePatProblem);
        }

        /// <summary>
        /// The playlist chain, one record per clip, little-endian: next record offset (2, 0 on
        /// the last), frame count (2), loops (1), display time in 0.05 s ticks (2), trigger (1,
        /// not used by the designer: 0), the 3-byte flash address of each frame's picture, and a
        /// CRC16 of the record before it (2).
        /// </summary>
        private byte[] GetPlaylistData(Dictionary<int, int> patIndexes)
        {
            uint pictureSize = (uint)(this.Project.Settings.Columns * this.Project.Settings.Device.Platform.BytesPerSegment);
            uint startPictureAddress = Memory.FIRST_PICTURE_ADDRESS + (8 * pictureSize);

            List<byte> data = new List<byte>();
            for (int i = 0; i < this.Clip.Count; i++)
            {
                Clip clip = this.Clip[i];
                int begin = data.Count;
                int frames = clip.ListOfFrames.Count;
                int next = i < this.Clip.Count - 1 ? begin + 8 + 3 * frames + 2 : 0;

                data.AddRange(BitConverter.GetBytes((ushort)next));
                data.AddRange(BitConverter.GetBytes((ushort)frames));
                data.Add((byte)clip.RepeatCount);
                data.AddRange(BitConverter.GetBytes((ushort)Math.Round(clip.PictureDuration / (double)Memory.TICS_PS)));
                data.Add(0);
                foreach (PictureFrame frame in clip.ListOfFrames)
                {
                    uint address = startPictureAddress + (uint)patIndexes[frame.PictureHashCode] * pictureSize;
                    data.Add((byte)address);
                    data.Add((byte)(address >> 8));
                    data.Add((byte)(address >> 16));
                }
                byte[] record = data.ToArray();
                data.AddRange(BitConverter.GetBytes(RS232Device.CRC16(record, begin, record.Length - begin)));
            }
            return data.ToArray();
        }
    }
}
