/*
 * Reads and writes a device's data flash through an RS232Device. The flash holds a playlist area
 * at address 0, a 64 KiB PAT at 64 KiB, and picture slots from 128 KiB. ReadPAT loads the playlist
 * and PAT areas and parses them into PatTable. WritePatTableData, ReadPlaylist and the check
 * methods depend on that parsed state. writePictureDataToFlash merges sectors at adjacent
 * addresses into runs, then erases and writes each run. ReadPlaylist follows the linked playlist
 * records, fetches the pictures they name in merged reads, decodes each picture into a frame, and
 * builds clips, reusing frames the editor already holds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DrawToolsLib.ImageManagment;
using System.Runtime.InteropServices;
using TELREVIO.Core;
using TELREVIO.Manager;
using TELREVIO.Manager.Structure;
using PelneTia.Models;

namespace PelneTia.Models
{
	public class Memory
	{
		/// <summary>
		/// Device carries every flash and configuration call. Project supplies SECTOR_SIZE, the
		/// settings that fix picture size and geometry, the editor's frames and DoEvents.
		/// </summary>
		public Project Project { get { return project; } set { project = value; } }
		public RS232Device Device { get { return device; } set { device = value; } }

		private Project project;
		private RS232Device device;


		/// <summary>
		/// Flash map: the playlist starts at 0 and is PLAYLIST_SIZE long, the PAT fills 64 KiB to
		/// 128 KiB, and picture slots start at 128 KiB. The first PAT_SYSTEMPICTURE_COUNT slots
		/// belong to system pictures.
		/// </summary>
		public const int FIRST_PICTURE_ADDRESS = 128 * 1024;
		public const int FIRST_PAT_ADDRESS = 64 * 1024;
		public const int PLAYLIST_START_ADDRESS = 0x000000;
		/// <summary>
		/// ReadPlaylist reads this many bytes and deletePlaylistData erases them, so every record
		/// and every next pointer must lie in offsets 0 to 32767.
		/// </summary>
		const int PLAYLIST_SIZE = 32 * 1024; //playlist

		/// <summary>
		/// The header is the sum of the seven field sizes below: 1 + 4 + 2 + 2 + 14 + 3 + 38 = 64.
		/// </summary>
		const byte PAT_HEADER_SIZE = 64;

		const int PAT_SYSTEMPICTURE_COUNT = 8;
		/// <summary>
		/// There are 8 + 4084 = 4092 entries of 16 bytes after the header, so 64 + 4092 × 16 =
		/// 65536, exactly PAT_SIZE.
		/// </summary>
		const int PAT_DATAPICTURE_COUNT = 4084;
		const int PAT_SIZE = 64 * 1024;

		const byte PAT_VERSION_SIZE = 1;
		const byte PAT_CRC32_SIZE = 4;
		const byte PAT_PICTURE_SIZE = 2;
		const byte PAT_PAT_SIZE = 2;
		const byte PAT_LASTPATWRITEDATETIME_SIZE = 14;
		const byte PAT_NUMOFPATWRITES_SIZE = 3;
		const byte PAT_RESERVE_SIZE = 38;

		/// <summary>
		/// Each picture entry takes 6 + 4 + 1 + 5 = 16 bytes. The data-picture entries start 8 × 16
		/// = 128 bytes after the header.
		/// </summary>
		const byte PAT_PICTURE_IDNAME_SIZE = 6;
		const byte PAT_PICTURE_CRC32_SIZE = 4;
		const byte PAT_PICTURE_STATUS_SIZE = 1;
		const byte PAT_PICTURE_RESERVED_SIZE = 5;

		/// <summary>
		/// Holds the flag that startOfWriting sets to CONFIG_PAT_OPEN or CONFIG_PAT_CLOSED.
		/// </summary>
		const uint CONFIG_PAT_OPEN_CLOSE_ADDRESS = 0x100;

		public const byte CONFIG_PAT_OPEN = 1;
		public const byte CONFIG_PAT_CLOSED = 0;

		/// <summary>
		/// The fields are array references, so the layout attribute does not set the bytes. The
		/// flash offsets come from the copies in getPATHeader and WritePatTableData.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		public struct PATHEADER
		{
			public Byte[] PatVersion;
			public Byte[] PatCRC32;
			public Byte[] PatPictureSize;
			public Byte[] PatPatSize;
			public Byte[] PatLastPatWriteDateTime;
			public Byte[] PatNumOfPatWrites;
			public Byte[] PatReserve;
		}
		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		public struct PATPICTURE
		{
			public Byte[] PictureIdName;
			public Byte[] PictureCRC32;
			public Byte[] PictureStatus;
			public Byte[] PictureReserved;
		}

		/// <summary>
		/// data keeps the raw 64 KiB as read, and getPatCheckSum works on it. WritePatTableData
		/// builds its bytes from header and the two entry arrays instead.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		public struct PATTABLE
		{
			public Byte[] data;
			public PATHEADER header;
			public PATPICTURE[] systemPictures;
			public PATPICTURE[] dataPictures;
			public int countOfDataPictures;

			public PATTABLE(Byte[] data, PATHEADER header, PATPICTURE[] systemPictures, PATPICTURE[] dataPictures, int countOfDataPictures)
			{
				this.data = data;
				this.header = header;
				this.systemPictures = systemPictures;
				this.dataPictures = dataPictures;
				this.countOfDataPictures = countOfDataPictures;
			}
		}


		/// <summary>
		/// The three bytes of a picture address, low byte first, in the order ReadPlaylist combines
		/// them.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		public struct PICADDRESS
		{
			public byte[] PicAddress0;
			public byte[] PicAddress1;
			public byte[] PicAddress2;
		}


		/// <summary>
		/// Names one playlist record in the order ReadPlaylist parses it: 8 header bytes, 3 address
		/// bytes per frame, then a 2-byte CRC16. For example, a two-frame record spans 8 + 6 + 2 =
		/// 16 bytes.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		public struct PLAYLIST
		{
			public byte[] NextSeqAddrL;
			public byte[] NextSeqAddrH;
			public byte[] NumOfFramesL;
			public byte[] NumOfFrameH;
			public byte[] NumOfLoops;
			public byte[] DisplTimeL;
			public byte[] DispTimeH;
			public byte[] Trigger;

			public PICADDRESS[] picAddress;

			public byte[] CRC16L;
			public byte[] CRC16H;
		}

		/// <summary>
		/// Holds picture ids, meaning the first four name bytes read as an int. WritePatTableData
		/// gives matching entries status 0x02, and ReadPlaylist loads only entries with that
		/// status.
		/// </summary>
		public List<int> ListOfPicturesInPlaylist { get { return listOfPicturesInPlaylist; } set { listOfPicturesInPlaylist = value; } }

		private List<int> listOfPicturesInPlaylist = new List<int>();

		/// <summary>
		/// Filled by ReadPAT. Until then its arrays are null, so WritePatTableData, ReadPlaylist
		/// and the check methods need ReadPAT to have run.
		/// </summary>
		public PATTABLE PatTable;
		public PLAYLIST[] Playlist;
		/// <summary>
		/// Set by ReadPAT to the first PLAYLIST_SIZE bytes. ReadPlaylist reads the flash again into
		/// a local of the same name and does not use this field.
		/// </summary>
		public Byte[] playlistData;

		/// <summary>
		/// Scratch counter that getPATPictures resets and then counts into. ReadPAT copies it out
		/// straight after parsing the data pictures.
		/// </summary>
		private int countOfDataPictures = 0;

		/// <summary>
		/// One display-time unit is 0.050, so a stored time of 20 gives a PictureDuration of 1.0.
		/// </summary>
		public const decimal TICS_PS = 0.050M;


		public Memory(RS232Device device, Project project)
		{
			this.Device = device;
			this.Project = project;
		}

		/// <summary>
		/// Reads sectors × SECTOR_SIZE bytes starting at address. The address is neither aligned
		/// nor checked here.
		/// </summary>
		public void ReadSectorsForPicture(uint address, int sectors, out byte[] oldData)
		{
			oldData = Device.DataFlashRead(address, (uint)(Project.SECTOR_SIZE * sectors));
		}

		public void ReadSectorsForSystemPicture(uint address, int sectors, out byte[] oldData)
		{
			oldData = Device.DataFlashRead(address, (uint)(Project.SECTOR_SIZE * sectors));
		}

		public Byte[] ReadPictureOneSector(uint address)
		{
			return Device.DataFlashRead(address, Project.SECTOR_SIZE);
		}

		/// <summary>
		/// Writes without erasing. writePictureDataToFlash is the path that erases before it
		/// writes.
		/// </summary>
		public void WritePictureData(uint address, Byte[] data)
		{
			Device.DataFlashWrite(address, data);
		}

		/// <summary>
		/// Keys must be in ascending order and the map must not be empty, since ElementAt(0) throws
		/// on an empty map. Only neighbouring keys exactly SECTOR_SIZE apart are joined, so each
		/// run becomes one erase pass and one write.
		/// </summary>
		public void writePictureDataToFlash(Dictionary<uint, byte[]> writeMapIn)
		{
			// This is fixed to false, so the erase-and-write block runs on every call.
			bool performanceMode = false;
			Dictionary<uint, List<byte>> sectors = new Dictionary<uint, List<byte>>();
			foreach (KeyValuePair<uint, byte[]> entry in writeMapIn)
			{
				sectors.Add(entry.Key, entry.Value.ToList());
			}

			// Maps the start address of each run to the bytes of all its sectors, joined in order.
			Dictionary<uint, List<byte>> runs = new Dictionary<uint, List<byte>>();//wszystkie
			// This is sectors without its first key, so at step ii its entry ii is read as the key
			// that follows entry ii of sectors. With keys A, A+S, A+3S (S = SECTOR_SIZE), the
			// result is one run at A of two sectors and one run at A+3S of one sector.
			Dictionary<uint, List<byte>> nextSectors = new Dictionary<uint, List<byte>>(sectors);//dane
			uint runStart = nextSectors.ElementAt(0).Key;
			uint sectorAddress = 0;
			nextSectors.Remove(runStart);
			for (int ii = 0; ii < sectors.Count; ii++)
			{
				sectorAddress = sectors.ElementAt(ii).Key;
				// An oversized entry is reported but still merged and written. Entries shorter
				// than a sector pass without a report.
				if (sectors.ElementAt(ii).Value.Count > Project.SECTOR_SIZE)
				{
					System.Windows.MessageBox.Show(TELREVIO.Core.Strings.unknown + "\n------------------------------------------------------------------------\n Wrong sector size at address: " + sectors.ElementAt(ii).Key.ToString("X4") + " Size: " + sectors.ElementAt(ii).Value.Count + "\n------------------------------------------------------------------------\n", TELREVIO.Core.Strings.error, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
					Console.WriteLine("writePictureDataToFlash input error: Not whole sector at address: " + sectors.ElementAt(ii).Key.ToString("X4") + " Bytes count: " + sectors.ElementAt(ii).Value.Count);
				}
				// When false, sectorAddress is the last key, and it becomes its own run unless it
				// was already joined into the current one.
				if (ii < nextSectors.Count)
				{
					uint nextAddress = nextSectors.ElementAt(ii).Key; //adres ostatniego dopisanego 
					// The next key follows the current one directly, so its bytes are appended to
					// the run that starts at runStart.
					if (sectorAddress + (uint)Project.SECTOR_SIZE == nextAddress) //jeœli przyleg³e scalamy
					{
						if (runs.ContainsKey(runStart))
						{
							runs[runStart].AddRange(nextSectors.ElementAt(ii).Value);
						}
						else
						{
							// The list is copied so that later AddRange calls grow the run, not
							// the entry in sectors.
							List<byte> values = new List<byte>(sectors[runStart]);
							values.AddRange(sectors[nextAddress]);
							runs.Add(runStart, values);
						}

					}
					else
					{
						// There is a gap before nextAddress. A run that never got a neighbour is
						// stored as this single sector, and the next run begins at nextAddress.
						if (!runs.ContainsKey(runStart))
						{
							runs[sectorAddress] = sectors[sectorAddress];
						}
						runStart = nextAddress;
					}
				}
				else
				{
					if (!runs.ContainsKey(runStart))
					{
						runs.Add(sectorAddress, sectors[sectorAddress]);
					}
				}
			}

			if (!performanceMode)
			{
				for (int i = 0; i < runs.Count; i++)
				{
					uint key = runs.ElementAt(i).Key;
					List<byte> value = runs.ElementAt(i).Value;
					double sec = value.Count / (double)Project.SECTOR_SIZE;
					// The number of sectors erased is rounded up. For example, a run of 2.5
					// sectors erases 3, starting at the run's key.
					for (int j = 0; j < (int)Math.Ceiling(sec); j++)
					{
						MessageManager.Instance.SetMessage(TELREVIO.Core.Strings.hardwareWritingSectors + " " + (j + 1) + "/" + (int)Math.Ceiling(sec));
						Project.DoEvents();
						Device.DataFlashSectorErase((uint)(key + Project.SECTOR_SIZE * j));
					}

					MessageManager.Instance.SetMessage(TELREVIO.Core.Strings.hardwareWritingPictures + " " + (i + 1) + "/" + runs.Count);
					Project.DoEvents();
					// The whole run goes out in one DataFlashWrite after all its sectors are
					// erased.
					Device.DataFlashWrite(key, value.ToArray());
				}
			}
		}

		/// <summary>
		/// Merges runs the same way, on arrays joined with Concat, with no sector-size check. It
		/// then erases and writes every run.
		/// </summary>
		public void writePictureDataToFlashOLD(Dictionary<uint, byte[]> writeMap)
		{
			DateTime startTimeW = DateTime.Now;
			long start = startTimeW.Ticks / TimeSpan.TicksPerMillisecond;
			long olds = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
			Console.WriteLine("transformToCorrectRawData: " + (olds - start));

			Dictionary<uint, byte[]> runs = new Dictionary<uint, byte[]>();
			Dictionary<uint, byte[]> nextSectors = new Dictionary<uint, byte[]>(writeMap);
			uint key = nextSectors.ElementAt(0).Key;
			uint lastKey = 0;
			nextSectors.Remove(nextSectors.Keys.First());
			for (int i = 0; i < writeMap.Count; i++)
			{
				lastKey = writeMap.ElementAt(i).Key;
				if (i < nextSectors.Count)
				{
					uint current = nextSectors.ElementAt(i).Key; //adres ostatniego dopisanego 
					if (lastKey + (uint)Project.SECTOR_SIZE == current) //jeœli przyleg³e scalamy
					{
						if (runs.ContainsKey(key))
						{
							runs[key] = runs[key].Concat(nextSectors.ElementAt(i).Value).ToArray();
						}
						else
						{
							runs.Add(key, writeMap[key].Concat(writeMap[current]).ToArray()); //po³¹cz wiersze 
						}

					}
					else
					{
						if (!runs.ContainsKey(key))
						{
							runs[lastKey] = writeMap[lastKey];
						}
						key = current;
					}
				}
				else
				{
					if (!runs.ContainsKey(key))
					{
						runs.Add(lastKey, writeMap[lastKey]);
					}
				}
			}


			for (int i = 0; i < runs.Count; i++)
			{
				uint runStart = runs.ElementAt(i).Key;
				byte[] value = runs.ElementAt(i).Value;
				int sec = (int)Math.Ceiling((double)value.Length / Project.SECTOR_SIZE);
				for (int j = 0; j < sec; j++)
				{
					MessageManager.Instance.SetMessage(TELREVIO.Core.Strings.hardwareWritingSectors + " " + (j + 1) + "/" + sec);
					Project.DoEvents();
					Device.DataFlashSectorErase((uint)(runStart + Project.SECTOR_SIZE * j));
				}


				MessageManager.Instance.SetMessage(TELREVIO.Core.Strings.hardwareWritingPictures + " " + (i + 1) + "/" + runs.Count);
				Project.DoEvents();
				Device.DataFlashWrite(runStart, value);
			}
		}

		/// <summary>
		/// Sets the flag at CONFIG_PAT_OPEN_CLOSE_ADDRESS and reports whether the flag read back
		/// equals cfg. Opening is refused, with nothing written, unless the flag currently reads
		/// CONFIG_PAT_CLOSED. For example, a flag reading 0xFF blocks an open. Closing always
		/// writes.
		/// </summary>
		public bool startOfWriting(byte cfg)
		{
			if (cfg == CONFIG_PAT_OPEN && Device.ReadConfigurationByte(CONFIG_PAT_OPEN_CLOSE_ADDRESS) != CONFIG_PAT_CLOSED)
			{
				return false;
			}

			Device.WriteConfigurationByte(CONFIG_PAT_OPEN_CLOSE_ADDRESS, cfg);

			if (Device.ReadConfigurationByte(CONFIG_PAT_OPEN_CLOSE_ADDRESS) != cfg)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Rebuilds the 64 KiB PAT image from PatTable, updates the header and the status of each
		/// data entry, then erases the PAT block and writes the image. PatTable must have come from
		/// ReadPAT, because the write counter, CRC and reserve arrays are read from it.
		/// </summary>
		public void WritePatTableData()
		{
			int position = 0;
			Byte[] pat = new Byte[PAT_SIZE];

			// These values are 4-byte ints, wider than their fields. Each copy below uses the
			// array's own length but advances only by the field size. The next field's copy then
			// overwrites the spill, so the copy order must not change.
			PatTable.header.PatVersion = BitConverter.GetBytes(1);
			PatTable.header.PatPictureSize = BitConverter.GetBytes(Project.Settings.Columns * Project.Settings.Device.Platform.BytesPerSegment);
			PatTable.header.PatLastPatWriteDateTime = BitConverter.GetBytes(DateTime.Now.Ticks);

			// Three 0xFF bytes mean an erased counter, as ReadPAT(false) produces, so counting
			// restarts at 1.
			if (PatTable.header.PatNumOfPatWrites[0] == 0xFF && PatTable.header.PatNumOfPatWrites[1] == 0xFF && PatTable.header.PatNumOfPatWrites[2] == 0xFF)
			{
				PatTable.header.PatNumOfPatWrites = BitConverter.GetBytes(1);
			}
			else
			{
				// The three stored bytes fill the low bytes of a zeroed uint. For example, bytes
				// 05 00 00 give 5, and the stored count becomes 6.
				uint[] writes = new uint[1];
				Buffer.BlockCopy(PatTable.header.PatNumOfPatWrites, 0, writes, 0, 3);
				PatTable.header.PatNumOfPatWrites = BitConverter.GetBytes(writes[0] + 1);
			}

			Array.Copy(PatTable.header.PatVersion, 0, pat, position, PatTable.header.PatVersion.Length);
			position += PAT_VERSION_SIZE;
			Array.Copy(PatTable.header.PatCRC32, 0, pat, position, PatTable.header.PatCRC32.Length);
			position += PAT_CRC32_SIZE;
			Array.Copy(PatTable.header.PatPictureSize, 0, pat, position, PatTable.header.PatPictureSize.Length);
			position += PAT_PICTURE_SIZE;
			Array.Copy(PatTable.header.PatPatSize, 0, pat, position, PatTable.header.PatPatSize.Length);
			position += PAT_PAT_SIZE;
			Array.Copy(PatTable.header.PatLastPatWriteDateTime, 0, pat, position, PatTable.header.PatLastPatWriteDateTime.Length);
			position += PAT_LASTPATWRITEDATETIME_SIZE;
			Array.Copy(PatTable.header.PatNumOfPatWrites, 0, pat, position, PatTable.header.PatNumOfPatWrites.Length);
			position += PAT_NUMOFPATWRITES_SIZE;
			Array.Copy(PatTable.header.PatReserve, 0, pat, position, PatTable.header.PatReserve.Length);
			position += PAT_RESERVE_SIZE;

			// System entries are copied as read, with no status change.
			for (int i = 0; i < PAT_SYSTEMPICTURE_COUNT; i++)
			{
				Array.Copy(PatTable.systemPictures[i].PictureIdName, 0, pat, position, PatTable.systemPictures[i].PictureIdName.Length);
				position += PAT_PICTURE_IDNAME_SIZE;
				Array.Copy(PatTable.systemPictures[i].PictureCRC32, 0, pat, position, PatTable.systemPictures[i].PictureCRC32.Length);
				position += PAT_PICTURE_CRC32_SIZE;
				Array.Copy(PatTable.systemPictures[i].PictureStatus, 0, pat, position, PatTable.systemPictures[i].PictureStatus.Length);
				position += PAT_PICTURE_STATUS_SIZE;
				Array.Copy(PatTable.systemPictures[i].PictureReserved, 0, pat, position, PatTable.systemPictures[i].PictureReserved.Length);
				position += PAT_PICTURE_RESERVED_SIZE;
			}

			int realPicCount = 0;

			int j = 0;
			// Every one of the 4084 slots is written, including empty ones, so entry j keeps its
			// position and stays at picture slot j.
			for (j = 0; j < PAT_DATAPICTURE_COUNT; j++)
			{
				// An entry whose first four name bytes read as 0 or as erased flash (FF FF FF FF,
				// that is -1) is not counted as a picture and keeps its status byte.
				if (BitConverter.ToInt32(PatTable.dataPictures[j].PictureIdName, 0) != -1 && BitConverter.ToInt32(PatTable.dataPictures[j].PictureIdName, 0) != 0)
				{
					if (existsPictureInPlaylist(BitConverter.ToInt32(PatTable.dataPictures[j].PictureIdName, 0)))
						PatTable.dataPictures[j].PictureStatus[0] = 0x02;
					else
						PatTable.dataPictures[j].PictureStatus[0] = 0x00;
					realPicCount++;
				}

				Array.Copy(PatTable.dataPictures[j].PictureIdName, 0, pat, position, PatTable.dataPictures[j].PictureIdName.Length);
				position += PAT_PICTURE_IDNAME_SIZE;
				Array.Copy(PatTable.dataPictures[j].PictureCRC32, 0, pat, position, PatTable.dataPictures[j].PictureCRC32.Length);
				position += PAT_PICTURE_CRC32_SIZE;
				Array.Copy(PatTable.dataPictures[j].PictureStatus, 0, pat, position, PatTable.dataPictures[j].PictureStatus.Length);
				position += PAT_PICTURE_STATUS_SIZE;
				Array.Copy(PatTable.dataPictures[j].PictureReserved, 0, pat, position, PatTable.dataPictures[j].PictureReserved.Length);
				position += PAT_PICTURE_RESERVED_SIZE;
			}

			PatTable.header.PatPatSize = BitConverter.GetBytes(realPicCount);
			// Offset 7 is where the picture-count field sits: version (1 byte) + CRC (4) + picture
			// size (2). It is patched in here after the loop has counted the real pictures.
			// Only the field's two bytes are copied; the rest of the int would run into the
			// write time.
			Array.Copy(PatTable.header.PatPatSize, 0, pat, 7, PAT_PAT_SIZE);

			// The CRC covers only the entries, from offset 64 to the end. It is stored at offset
			// 1, just after the version byte.
			uint checkSum = RS232Device.CRC32(pat, PAT_HEADER_SIZE, pat.Length - PAT_HEADER_SIZE);
			PatTable.header.PatCRC32 = BitConverter.GetBytes(checkSum);
			Array.Copy(PatTable.header.PatCRC32, 0, pat, PAT_VERSION_SIZE, PatTable.header.PatCRC32.Length);

			// The block is erased first because DataFlashWrite does not erase.
			deletePatTable();

			Device.DataFlashWrite(FIRST_PAT_ADDRESS, pat);
		}

		/// <summary>
		/// Covers the same range as the CRC computed in WritePatTableData, so it can be compared
		/// with the stored header CRC.
		/// </summary>
		public uint getPatCheckSum()
		{
			return RS232Device.CRC32(PatTable.data, PAT_HEADER_SIZE, PatTable.data.Length - PAT_HEADER_SIZE);
		}

		public void deletePatTable()
		{
			Device.DataFlashBlockErase(FIRST_PAT_ADDRESS);
		}

		/// <summary>
		/// Erases the sectors of the playlist area, since WritePlaylistData only programs bytes
		/// over what is there.
		/// </summary>
		public void deletePlaylistData()
		{
			// Erases PLAYLIST_SIZE / SECTOR_SIZE sectors. For example, a 4096-byte sector gives 8
			// erases.
			for (uint address = PLAYLIST_START_ADDRESS; address < PLAYLIST_START_ADDRESS + PLAYLIST_SIZE; address += Project.SECTOR_SIZE)
			{
				Device.DataFlashSectorErase(address);
			}
		}

		/// <summary>
		/// Writes without erasing. deletePlaylistData clears the area first.
		/// </summary>
		public void WritePlaylistData(uint address, Byte[] data)
		{
			Device.DataFlashWrite(address, data);
		}

		/// <summary>
		/// Returns one Clip per playlist record, following next pointers from offset 0 until a
		/// pointer of 0. If no PAT entry has status 0x02, it returns an empty list without reading
		/// the playlist. A CRC16 mismatch throws InvalidOperationException.
		/// </summary>
		public List<Clip> ReadPlaylist(Direction direction)
		{
			int pictureSize = Project.Settings.Columns * Project.Settings.Device.Platform.BytesPerSegment;
			// System slots come first. For example, if pictureSize were 1000, data slot 0 would
			// start at 131072 + 8000 = 139072.
			uint startPictureAddress = FIRST_PICTURE_ADDRESS + (PAT_SYSTEMPICTURE_COUNT * (uint)pictureSize);

			Dictionary<int, uint> picturesReaded = new Dictionary<int, uint>();
			Dictionary<int, Picture> flashPictureNames = new Dictionary<int, Picture>();

			for (int i = 0; i < PatTable.dataPictures.Length; i++) {
				// Only entries marked 0x02, which WritePatTableData gives to pictures in
				// ListOfPicturesInPlaylist, are fetched. The key is the PAT index.
				if (PatTable.dataPictures[i].PictureStatus[0] == 0x02) {
					uint address = (uint)(startPictureAddress + pictureSize * i);

					picturesReaded.Add(i, address);//name index 0 in pat - address

					var flashPicture = new Picture();
					flashPicture.name = BitConverter.ToInt32(PatTable.dataPictures[i].PictureIdName, 0);
					flashPicture.checkSum = BitConverter.ToUInt32(PatTable.dataPictures[i].PictureCRC32, 0);
					flashPictureNames.Add(i, flashPicture);
				}
			}

			if (picturesReaded.Count == 0) {
				return new List<Clip>();
			}

			Dictionary<int, byte[]> readPictures = getPictureData(picturesReaded, pictureSize);

			List<Clip> clips = new List<Clip>();

			byte[] playlistData = Device.DataFlashRead(PLAYLIST_START_ADDRESS, PLAYLIST_SIZE);
			int position = 0;
			do
			{
				int beginPositionOfCRC16 = position;
				byte nextLow = playlistData[position++];
				byte nextHigh = playlistData[position++];
				// Two-byte values are stored low byte first. For example, bytes 2C 01 give 300.
				long numberOfPictures = playlistData[position++] + playlistData[position++] * 256;
				Byte repetitions = playlistData[position++];
				long time = playlistData[position++] + playlistData[position++] * 256;
				Byte trigger = playlistData[position++];

				UInt32[] addresses = new UInt32[numberOfPictures];

				for (int j = 0; j < numberOfPictures; j++)
				{
					addresses[j] = (playlistData[position++] + (playlistData[position++] * 256U) + (playlistData[position++] * 65536U));
				}

				UInt32 storedCRC = (playlistData[position++] + playlistData[position++] * 256U);
				// The checksum runs from the record's first byte through its last address byte,
				// leaving out the two stored CRC bytes. For a two-frame record that is 14 bytes.
				UInt32 checkSum = RS232Device.CRC16(playlistData, beginPositionOfCRC16, position - 2 - beginPositionOfCRC16);

				if(storedCRC != checkSum)
					throw new InvalidOperationException("Invalid checkSum");

				// The pointer is an offset into the playlist buffer. Because the area starts at
				// address 0, that offset equals the flash address.
				position = nextLow + nextHigh * 256;

				Clip clip = new Clip();
				clip.ClipIndex = "0";
				clip.FramesCount = Convert.ToString(numberOfPictures);
				clip.RepeatCount = repetitions;
				clip.RepeatCountFormatted = repetitions + "x";
				// For example, a time of 20 gives 1.0. With 3 repetitions and 4 frames, TotalTime
				// is 3 × 1.0 × 4 = 12.
				clip.PictureDuration = (double)(time*TICS_PS);
				clip.TotalTime = (repetitions * clip.PictureDuration * numberOfPictures);
				clips.Add(clip);

				for (int index = 0; index < numberOfPictures; index++) {
					// Turns a flash address back into a PAT index. With pictureSize 1000, address
					// 141072 gives (141072 − 139072) / 1000 = 2. The index must belong to an entry
					// with status 0x02, or the dictionary lookups throw KeyNotFoundException.
					int patIndex = (int)(((addresses[index] - startPictureAddress) / pictureSize));

					// A picture id already in the editor reuses that frame, so each distinct
					// picture is decoded and added to Project only once.
					PictureFrame pictureFrame = pictureFrameAlreadyExists(flashPictureNames[patIndex].name);

					PictureFrame clipFrame = null;

					if (pictureFrame == null)
					{
						pictureFrame = readPicture(readPictures[patIndex], pictureSize, direction);
						pictureFrame.PictureHashCode = flashPictureNames[patIndex].name;
						Project.AddFrame(pictureFrame);
					}

					// The clip gets its own frame that shares the source frame's thumbnail,
					// preview, graphics list and Id, and is recorded in PictureFrameCopies.
					clipFrame = new PictureFrame(pictureFrame, false);
					clipFrame.Canvas.CanvasThumbnailImage = pictureFrame.Canvas.CanvasThumbnailImage;
					clipFrame.SetPreviewFrame(pictureFrame.PreviewFrame);
					clipFrame.PictureHashCode = pictureFrame.PictureHashCode;
					clipFrame.Canvas.GraphicsList = pictureFrame.Canvas.GraphicsList;
					clipFrame.Id = pictureFrame.Id;
					pictureFrame.PictureFrameCopies.Add(clipFrame);

					clip.addFrame(clipFrame, -1);
					MessageManager.Instance.SetMessage(TELREVIO.Core.Strings.decodingPictures + " " + (index + 1) + "/" + numberOfPictures);
					Project.DoEvents();
				}
			} while (position != 0);

			return clips;
		}

		/// <summary>
		/// Scans the editor's frames in order and returns the first whose PictureHashCode equals
		/// the id, or null.
		/// </summary>
		private PictureFrame pictureFrameAlreadyExists(int pictureName)
		{
			foreach (PictureFrame frame in this.Project.Editor.Frames)
			{
				if(frame.PictureHashCode == pictureName)
					return frame;
			}

			return null;
		}

		/// <summary>
		/// Groups pictures at consecutive addresses so each group takes one DataFlashRead, then
		/// splits the bytes back into pictures keyed by PAT index. For example, indices 0, 1, 2 and
		/// 5 give one read of 3 × pictureSize and one read of pictureSize. picturesPat must not be
		/// empty, which ReadPlaylist checks before calling.
		/// </summary>
		private Dictionary<int, byte[]> getPictureData(Dictionary<int, uint> picturesPat, int pictureSize)
		{
			uint startPictureAddress = FIRST_PICTURE_ADDRESS + (PAT_SYSTEMPICTURE_COUNT * (uint)pictureSize);
			Dictionary<uint, uint> sectorsPictures = new Dictionary<uint, uint>();
			Dictionary<int, uint> nextPictures = new Dictionary<int, uint>(picturesPat);
			uint currentAddress = picturesPat.ElementAt(0).Value;
			uint lastAddress = 0;

			nextPictures.Remove(picturesPat.ElementAt(0).Key);

			for (int j = 0; j < picturesPat.Count; j++)
			{
				lastAddress = picturesPat.ElementAt(j).Value;

				if (j < nextPictures.Count)
				{
					uint current = nextPictures.ElementAt(j).Value;
					if (lastAddress + pictureSize == current)
					{
						if (sectorsPictures.ContainsKey(currentAddress))
							sectorsPictures[currentAddress] += (uint)pictureSize;
						else
							sectorsPictures.Add(currentAddress, (uint)(pictureSize * 2));
					}
					else
					{
						if (!sectorsPictures.ContainsKey(currentAddress))
							sectorsPictures[lastAddress] = (uint)pictureSize;
						currentAddress = current;
					}
				}
				else
				{
					if (!sectorsPictures.ContainsKey(currentAddress))
						sectorsPictures.Add(currentAddress, (uint)pictureSize);
				}
			}

			// Each key is a group's start address and each value is its length in bytes.
			Dictionary<uint, byte[]> sectors = new Dictionary<uint, byte[]>();
			for (int i = 0; i < sectorsPictures.Count; i++) {
				byte[] sector = Device.DataFlashRead(sectorsPictures.ElementAt(i).Key, sectorsPictures.ElementAt(i).Value);
				sectors.Add(sectorsPictures.ElementAt(i).Key, sector);
			}

			Dictionary<int, byte[]> pictures = new Dictionary<int, byte[]>();
			for (int i = 0; i < sectors.Count; i++)
			{
				int offset = 0;
				while (offset < sectors.ElementAt(i).Value.Length)
				{
					uint sectorAddress = sectors.ElementAt(i).Key;
					// The PAT index is recomputed from each chunk's address, so the result matches
					// the patIndex that ReadPlaylist derives.
					int index = (int)(((sectorAddress + offset - startPictureAddress) / pictureSize));

					byte[] picture = new byte[pictureSize];

					KeyValuePair<uint, byte[]> sector = sectors.ElementAt(i);

					Array.Copy(sector.Value, offset, picture, 0, pictureSize);

					pictures.Add(index, picture);

					offset += pictureSize;
				}
			}

			return pictures;
		}

		/// <summary>
		/// Each BytesPerSegment slice of data is one column. The columns are then rotated, and the
		/// grid is transposed into [Rows, Columns] with rows flipped.
		/// </summary>
		private Color[,] changeRawDataForView(Byte[] data, Direction direction)
		{
			Color[,] colors = new Color[Project.Settings.Columns, Project.Settings.Rows];

			int segmentbyteSize = Project.Settings.Device.Platform.BytesPerSegment;

			int index = 0;
			int column = 0;

			// For LEFT, the first segment goes to the last column and the columns fill backwards.
			if (direction == Direction.LEFT) column = Project.Settings.Columns - 1;

			byte[] segment = new byte[segmentbyteSize];

			while (index < data.Length)
			{
				Array.Copy(data, index, segment, 0, segmentbyteSize);
				Color[] segmentColors = convertToColor(segment, direction);
				for (int i = 0; i < segmentColors.Length; i++)
				{
					colors[column, i] = segmentColors[i];
				}
				index += segmentbyteSize;
				if (direction == Direction.LEFT)
					column--;
				else
					column++;
			}

			Color[,] shifted = new Color[Project.Settings.Columns, Project.Settings.Rows];

			// For example, with 360 columns, source column 0 lands at column 270 and the following
			// columns move down from there, wrapping from 0 to 359. It is worked out in float, as
			// the encoder (WriteableBitmapLite) does: for 512 columns that gives 384, not 385.
			double offset = (Project.Settings.Columns / 360f) * 270f;
			int shiftedColumn = (int)(Math.Ceiling(offset));

			for (int i = 0; i < Project.Settings.Columns; i++)
			{
				for (int j = 0; j < Project.Settings.Rows; j++)
				{
					shifted[shiftedColumn, j] = colors[i, j];
				}
				shiftedColumn -= 1;
				if (shiftedColumn < 0)
					shiftedColumn = Project.Settings.Columns - 1;
			}


			// Row order is flipped. For example, with 16 rows, LED 0 of a segment ends in row 15.
			Color[,] transposed = new Color[Project.Settings.Rows, Project.Settings.Columns];

			for (int i = 0; i < Project.Settings.Columns; i++)
			{
				for (int j = 0; j < Project.Settings.Rows; j++)
				{
					transposed[Project.Settings.Rows - j - 1, i] = shifted[i, j];
				}
			}
			return transposed;
		}

		/// <summary>
		/// Each run of three bits, taken from the lowest bit of the first byte upward, sets red,
		/// green and blue fully on or off. For example, a byte 0x05 gives bits 1, 0, 1, which is
		/// magenta (255, 0, 255).
		/// </summary>
		private Color[] convertToColor(Byte[] data, Direction direction)
		{
			byte[] bytes = data;

			// For RIGHT, the byte order is reversed before the bits are read. The bit order within
			// each byte is unchanged.
			if (direction == Direction.RIGHT)
				bytes = data.Reverse().ToArray();

			Color[] colors = new Color[Project.Settings.Rows];
			System.Collections.BitArray bitArray = new System.Collections.BitArray(bytes);
			int position = 0;
			int led = 0;

			// Only whole triples are used. For example, 4 bytes give 32 bits, so 10 LEDs, and the
			// last 2 bits are ignored. The triple count must not exceed Rows.
			while (position < bitArray.Length - 2)
			{
				Byte red = 0;
				Byte green = 0;
				Byte blue = 0;
				if (bitArray[position])
					red = 255;
				if (bitArray[position + 1])
					green = 255;
				if (bitArray[position + 2])
					blue = 255;

				colors[led] = Color.FromRgb(red, green, blue);
				led++;
				position += 3;
			}
			return colors;
		}

		/// <summary>
		/// Turns raw picture bytes into a PictureFrame. The colour grid becomes a bitmap, which is
		/// kept as BitLayer and also encoded to PNG to build a CANVAS_SIZE-square thumbnail for the
		/// canvas and preview.
		/// </summary>
		private PictureFrame readPicture(byte[] data, int pictureSize, Direction direction)
		{
			PictureFrame pictureFrame = new PictureFrame();
			Color[,] colors = changeRawDataForView(data, direction);

			WriteableBitmap bitmap = pictureFrame.PreviewFrame.TransformBack(Project.Settings, colors);

			BitmapEncoder encoder = new PngBitmapEncoder();
			encoder.Frames.Add(BitmapFrame.Create(bitmap));
			MemoryStream ms = new MemoryStream();

			encoder.Save(ms);

			pictureFrame.BitLayer = new WriteableBitmapLite(bitmap);
			BitmapImage thumbnail = new BitmapImage();
			thumbnail.BeginInit();
			thumbnail.StreamSource = ms;
			thumbnail.DecodePixelWidth = PictureFrame.CANVAS_SIZE;
			thumbnail.DecodePixelHeight = PictureFrame.CANVAS_SIZE;
			// OnLoad decodes the whole image during EndInit rather than on first use.
			thumbnail.CacheOption = BitmapCacheOption.OnLoad;
			thumbnail.EndInit();

			pictureFrame.Canvas.CanvasThumbnailImage.BitmapImage = thumbnail;
			pictureFrame.PreviewFrame.hardwareTransformShape(thumbnail, Project.Settings);
			return pictureFrame;
		}

		#region PAT Section

		/// <summary>
		/// Loads the first 128 KiB, covering the playlist and PAT areas, and parses the PAT into
		/// PatTable. With readFromDevice false, it parses an all-0xFF buffer, as erased flash
		/// reads, so every entry counts as empty.
		/// </summary>
		public void ReadPAT(bool readFromDevice = true)
		{
			byte[] memoryMap = new byte[FIRST_PICTURE_ADDRESS];

			if (!readFromDevice)
			{
				for (int i = 0; i < memoryMap.Length; i++)
				{
					memoryMap[i] = 0xFF;
				}
			}
			else
			{
				memoryMap = Device.DataFlashRead(0x000000, FIRST_PICTURE_ADDRESS);
			}

			playlistData = getPLAYLIST(memoryMap);

			Byte[] patData = getPAT(memoryMap);

			// Data pictures are parsed before system pictures. getPATPictures resets
			// countOfDataPictures, so the count must be copied before the system-picture call
			// inside the constructor arguments runs.
			PATPICTURE[] dataPictures = getPATPictures(patData, PAT_DATAPICTURE_COUNT, PAT_SYSTEMPICTURE_COUNT * (PAT_PICTURE_IDNAME_SIZE + PAT_PICTURE_CRC32_SIZE + PAT_PICTURE_STATUS_SIZE + PAT_PICTURE_RESERVED_SIZE));

			int countOfDataPictures = this.countOfDataPictures;

			PatTable = new PATTABLE(patData,
									getPATHeader(patData),
									getPATPictures(patData, PAT_SYSTEMPICTURE_COUNT, 0),
									dataPictures,
									countOfDataPictures);
		}

		/// <summary>
		/// Returns the 64 KiB at FIRST_PAT_ADDRESS, which is the second half of the 128 KiB map.
		/// </summary>
		private Byte[] getPAT(Byte[] data)
		{
			Byte[] pat = new Byte[PAT_SIZE];
			Array.Copy(data, FIRST_PAT_ADDRESS, pat, 0, PAT_SIZE);
			return pat;
		}

		private Byte[] getPLAYLIST(Byte[] data)
		{
			Byte[] playlist = new Byte[PLAYLIST_SIZE];
			Array.Copy(data, 0, playlist, 0, PLAYLIST_SIZE);
			return playlist;
		}

		/// <summary>
		/// Parses count 16-byte entries, starting from PAT_HEADER_SIZE + from. countOfDataPictures
		/// is reset on every call and only counts when from &gt; 0.
		/// </summary>
		private PATPICTURE[] getPATPictures(Byte[] patData, int count, int from)
		{
			if (from > 0)
			{
				countOfDataPictures++;
			}
			countOfDataPictures = 0;
			int patPosition = PAT_HEADER_SIZE + from;
			PATPICTURE[] pictures = new PATPICTURE[count];
			for (int i = 0; i < count; i++)
			{
				PATPICTURE picture;
				picture = new PATPICTURE();

				Byte[] name = new byte[PAT_PICTURE_IDNAME_SIZE];
				Array.Copy(patData, patPosition, name, 0, PAT_PICTURE_IDNAME_SIZE);
				picture.PictureIdName = name;
				patPosition += PAT_PICTURE_IDNAME_SIZE;

				// Only the first name byte is tested here, while WritePatTableData tests the first
				// four bytes as an int.
				if (name[0] != 0x00 && name[0] != 0xFF && from > 0)
				{
					countOfDataPictures++;
				}

				Byte[] checkSum = new byte[PAT_PICTURE_CRC32_SIZE];
				Array.Copy(patData, patPosition, checkSum, 0, PAT_PICTURE_CRC32_SIZE);
				picture.PictureCRC32 = checkSum;
				patPosition += PAT_PICTURE_CRC32_SIZE;

				Byte[] statusByte = new byte[PAT_PICTURE_STATUS_SIZE];
				Array.Copy(patData, patPosition, statusByte, 0, PAT_PICTURE_STATUS_SIZE);
				picture.PictureStatus = statusByte;
				patPosition += PAT_PICTURE_STATUS_SIZE;

				Byte[] reserved = new byte[PAT_PICTURE_RESERVED_SIZE];
				Array.Copy(patData, patPosition, reserved, 0, PAT_PICTURE_RESERVED_SIZE);
				picture.PictureReserved = reserved;
				patPosition += PAT_PICTURE_RESERVED_SIZE;

				pictures[i] = picture;
			}
			return pictures;
		}

		/// <summary>
		/// Slices the 64-byte header at offsets 0, 1, 5, 7, 9, 23 and 26, the same offsets
		/// WritePatTableData writes to.
		/// </summary>
		private PATHEADER getPATHeader(Byte[] patData)
		{
			int patPosition = 0;
			PATHEADER header;
			header = new PATHEADER();

			Byte[] version = new byte[PAT_VERSION_SIZE];

			Array.Copy(patData, patPosition, version, 0, PAT_VERSION_SIZE);
			header.PatVersion = version;
			patPosition += PAT_VERSION_SIZE;

			Byte[] checkSum = new byte[PAT_CRC32_SIZE];
			Array.Copy(patData, patPosition, checkSum, 0, PAT_CRC32_SIZE);
			header.PatCRC32 = checkSum;
			patPosition += PAT_CRC32_SIZE;

			Byte[] pictureSize = new byte[PAT_PICTURE_SIZE];
			Array.Copy(patData, patPosition, pictureSize, 0, PAT_PICTURE_SIZE);
			header.PatPictureSize = pictureSize;
			patPosition += PAT_PICTURE_SIZE;

			Byte[] patSize = new byte[PAT_PAT_SIZE];
			Array.Copy(patData, patPosition, patSize, 0, PAT_PAT_SIZE);
			header.PatPatSize = patSize;
			patPosition += PAT_PAT_SIZE;

			Byte[] lastSavedTime = new byte[PAT_LASTPATWRITEDATETIME_SIZE];
			Array.Copy(patData, patPosition, lastSavedTime, 0, PAT_LASTPATWRITEDATETIME_SIZE);
			header.PatLastPatWriteDateTime = lastSavedTime;
			patPosition += PAT_LASTPATWRITEDATETIME_SIZE;

			Byte[] numOfPatWrites = new byte[PAT_NUMOFPATWRITES_SIZE];
			Array.Copy(patData, patPosition, numOfPatWrites, 0, PAT_NUMOFPATWRITES_SIZE);
			header.PatNumOfPatWrites = numOfPatWrites;
			patPosition += PAT_NUMOFPATWRITES_SIZE;

			Byte[] reserve = new byte[PAT_RESERVE_SIZE];
			Array.Copy(patData, patPosition, reserve, 0, PAT_RESERVE_SIZE);
			header.PatReserve = reserve;
			patPosition += PAT_RESERVE_SIZE;

			return header;
		}

		#endregion

		#region Editor Import

		/// <summary>
		/// Performs a linear search of ListOfPicturesInPlaylist.
		/// </summary>
		private bool existsPictureInPlaylist(int idName)
		{
			if (ListOfPicturesInPlaylist.Contains(idName))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Returns the index of the first data entry whose id matches, with change set when its
		/// stored CRC32 differs from checkSum. If no entry matches, it returns -1 with change true.
		/// For example, a match at entry 5 with an equal CRC returns 5 with change false.
		/// </summary>
		public int CheckPictureData(int idName, UInt32 checkSum, out bool change)
		{
			change = false;
			int position = 0;
			foreach (PATPICTURE picture in PatTable.dataPictures)
			{
				int name = BitConverter.ToInt32(picture.PictureIdName, 0);
				if (name == idName)
				{
					UInt32 sum = BitConverter.ToUInt32(picture.PictureCRC32, 0);
					if (sum != checkSum)
					{
						change = true;
						return position;
					}
					change = false;
					return position;
				}
				position++;
			}
			change = true;
			return -1;
		}

		/// <summary>
		/// Returns true when the stored CRC32 of system entry position, 0 to 7, differs from
		/// checkSum.
		/// </summary>
		public bool checkSystemPictureData(int position, uint checkSum)
		{
			uint sum = BitConverter.ToUInt32(PatTable.systemPictures[position].PictureCRC32, 0);
			if (sum != checkSum)
				return true;
			return false;
		}

		#endregion

		/// <summary>
		/// Holds the id and CRC32 of a PAT entry. ReadPlaylist uses the id as the PictureHashCode
		/// for frames it decodes.
		/// </summary>
		private struct Picture
		{
			public int name;
			public uint checkSum;
		}
	}
}
