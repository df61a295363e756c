/*
 * Models a playlist as an ordered list of clips, each with a loop count, a delay and picture
 * numbers. It converts the list to and from a 4096-byte chain of linked records. Each record
 * starts with the offset of the next, so SetData walks the chain from offset 0 and GetData writes
 * records back to back. List changes reach PropertyChanged only after HookChanges has been called.
 * HookChanges also hooks every clip already present, and the ItemAdded branch hooks clips added
 * later.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using TELREVIO.Manager.Utils;

namespace TELREVIO.Manager.Entities
{
    [Serializable()]
    public class Playlist : BaseObject
    {
        private BindingList<Clip> clips;

        public BindingList<Clip> Clips
        {
            get { return clips; }
        }

        public Playlist()
        {
            clips = new BindingList<Clip>();
        }

        /// <summary>
        /// Any list change raises "Clips"; an added clip is hooked so that its own edits are
        /// reported too.
        /// </summary>
        void ClipsListChanged(object sender, ListChangedEventArgs e)
        {
            OnPropertyChanged("Clips");
            if (e.ListChangedType == ListChangedType.ItemAdded)
            {
                clips[e.NewIndex].HookChanges();
            }
        }
        public override void HookChanges()
        {
            
            if (clips != null)
            {
                clips.ListChanged += new ListChangedEventHandler(ClipsListChanged);
                foreach (Clip clip in clips)
                {
                    clip.HookChanges();
                }
            }
        }

        [XmlIgnore]
        public TimeSpan TotalTime
        {
            get
            {
                TimeSpan ans = new TimeSpan(0);
                foreach (Clip clip in clips)
                {
                    ans = ans.Add(clip.TotalTime);
                }
                return ans;
            }
        }
        [XmlIgnore]
        public string TotalTimeString
        {
            get
            {
                TimeSpan ts = TotalTime;
                // Minutes are not capped at 60: 75.5 seconds gives 01:15.500, and 61 minutes gives
                // 61:00.000.
                return string.Format("{0:00}:{1:00}.{2:000}", Convert.ToInt32(Math.Floor(ts.TotalMinutes)), ts.Seconds, ts.Milliseconds);
            }
        }

        /// <summary>
        /// Record layout: the next-record offset as low then high byte (0 on the last record), the
        /// picture count, loops, the delay as two little-endian bytes, each picture number plus 16,
        /// then a checksum.
        /// </summary>
        public byte[] GetData()
        {
            byte[] result = new byte[4096];
            int pointer = 0;
            for (int i = 0; i < this.Clips.Count; i++)
            {
                int recordStart = pointer;
                Clip currClip = Clips[i];
                // The next record starts right after this one: 6 fixed bytes, one byte per
                // picture, then the checksum. A first clip with 3 pictures gives 0 + 6 + 3 + 1 =
                // 10.
                ushort nextPos = (ushort)(6+currClip.Pictures.Count+1+pointer);
                if (i == Clips.Count - 1)
                {
                    result[pointer++] = 0x00;
                    result[pointer++] = 0x00;
                }
                else
                {
                    result[pointer++] = (byte)(nextPos % 256);
                    result[pointer++] = (byte)(nextPos / 256);

                }
                // Count and loops take one byte each, so only their low byte is kept. All records
                // must fit 4096 bytes or the write throws; unused bytes stay zero, and an empty
                // playlist gives 4096 zeros.
                result[pointer++] = (byte)currClip.Pictures.Count;
                result[pointer++] = (byte)currClip.Loops;

                // Delay is stored in units of 50000: 125000 gives 2.5, which decimal rounding to
                // even turns into 2.
                long delayVal = (long)Math.Round((decimal)currClip.Delay / 1000 / 50);
                result[pointer++] = ((byte)(delayVal % 256));
                result[pointer++] = ((byte)(delayVal / 256));

                for (int j = 0; j < currClip.Pictures.Count; j++)
                {
                    result[pointer++] = ((byte)(currClip.Pictures[j] + 16));
                }
                // pointer still points at the checksum slot, so the length covers exactly the
                // record's earlier bytes; SetData checks the same range.
                result[pointer++] = Core.RS232Device.GetCheckSum(result, recordStart, pointer - recordStart);
            }
            return result;
        }

        public void SetData(byte[] data)
        {
            if (data == null)
            {
                throw new ArgumentException("data are null");
            }
            // Existing clips are dropped first, so a failing record leaves only the clips read
            // before it.
            clips.Clear();
            int pointer = 0;
            int recordCount = 0;
            List<int> visitedOffsets = new List<int>();
            do
            {
                // A repeated offset means the chain loops back. This check and the 1024-record cap
                // stop the walk from running forever.
                if (visitedOffsets.Contains(pointer))
                {
                    throw new InvalidOperationException("Circle in postion");
                }
                visitedOffsets.Add(pointer);
                recordCount++;
                if (recordCount > 1024)
                {
                    throw new InvalidOperationException("Large counter");
                }
                int recordStart = pointer;
                Clip newClip = new Clip();

                byte ptrGotoLow = data[pointer++];
                byte ptrGotoHigh = data[pointer++];
                byte clipLen = data[pointer++];
                newClip.Loops = data[pointer++];

                // Low byte first, then scaled back by 50000, the inverse of GetData.
                long iDelay = data[pointer++] + (data[pointer++] * 256);
                newClip.Delay = Convert.ToDouble(iDelay * 50000);

                newClip.Pictures.Clear();
                for (int i = 0; i < clipLen; i++)
                {
                    newClip.Pictures.Add(data[pointer++] - 16);
                }
                byte checkSum = data[pointer++];

                byte countCheckSum = Core.RS232Device.GetCheckSum(data, recordStart, pointer - recordStart -1);

                if (checkSum != countCheckSum)
                {
                    throw new InvalidOperationException("Invalid checkSum");
                }
                // Offset 0 ends the chain, so no later record can sit at offset 0. A clip is added
                // only after its checksum has passed.
                pointer = ptrGotoLow + (ptrGotoHigh * 256);
                clips.Add(newClip);
            } while (pointer != 0);
        }
    }

    [Serializable()]
    public class Clip : BaseObject
    {
        private int loops;
        private double delay;
        private BindingList<int> pictures;

        [Bindable(true)]
        public int Loops
        {
            get { return loops; }
            set
            {
                if (loops != value)
                {
                    this.loops = value;
                    OnPropertyChanged("Loops");
                }
            }
        }

        [Bindable(true)]
        public double Delay
        {
            get { return delay; }
            set
            {
                if (value != delay)
                {
                    delay = value;
                    OnPropertyChanged("Delay");
                }
            }
        }

        [XmlIgnore]
        public TimeSpan TotalTime
        {
            get
            {
                // Delay times pictures times loops, as milliseconds: Delay 200 with 3 pictures and
                // 2 loops gives 1200 ms, shown as 00:01.200.
                double totalTime = (Delay * (Pictures != null ? Pictures.Count : 0) * Loops);
                return TimeSpan.FromMilliseconds(totalTime);
            }
        }

        [XmlIgnore]
        public string TotalTimeString
        {
            get
            {
                return string.Format("{0:00}:{1:00}.{2:000}",
                   Convert.ToInt32(Math.Floor(TotalTime.TotalMinutes)),
                   TotalTime.Seconds,
                  TotalTime.Milliseconds);
            }
        }

        public BindingList<int> Pictures
        {
            get { return pictures; }
        }

        public Clip()
        {
            pictures = new BindingList<int>();
        }

        /// <summary>
        /// Only the picture list needs hooking; Loops and Delay raise their own events from their
        /// setters.
        /// </summary>
        public override void HookChanges()
        {
            if (pictures != null)
            {
                pictures.ListChanged += new ListChangedEventHandler(PicturesListChanged);
            }
        }

        void PicturesListChanged(object sender, ListChangedEventArgs e)
        {
            OnPropertyChanged("Pictures");
        }
    }
}
