using System;
using System.Collections.Generic;
using EvsaLix.Configuration;
using Fenreria.Interfaces;
using Fenreria.Interfaces.RawDataSource;

namespace Fenreria.Shared
{
    /// <summary>
    /// A frame buffer slot: the last frame written to it, its auto-exposure state and its
    /// metadata. Its state holds all of these, so a saved frame can be read back into a slot.
    /// A frame may also stand for a format alone (a size, a pixel pitch), as a saved file gives it back.
    /// </summary>
    public class Frame : IFrame, IFrameMetadata, IPersistent
    {
        private const string DataKey = "Data", DataTypeKey = "DataType", MetadataKey = "Metadata";

        private readonly Dictionary<string, object> _metadata = new Dictionary<string, object>();
        private bool? _hasData;

        public Frame()
        {
        }

        /// <summary>
        /// A frame of the size without data.
        /// </summary>
        public Frame(int width, int height)
        {
            Width = width;
            Height = height;
        }

        /// <summary>
        /// A frame of the size holding the data (row-major), taken now.
        /// </summary>
        public Frame(int width, int height, int[] data) : this(width, height)
        {
            TimeStamp = DateTime.Now;
            SetData(data);
        }

        public int Width { get; private set; }

        public int Height { get; private set; }

        public int[] Data { get; private set; } = new int[0];

        public int NormalizedShift { get; private set; }

        public long Total { get; private set; }

        public DateTime TimeStamp { get; private set; }

        public int BinningX { get; private set; } = 1;

        public double PixelScaleXum { get; set; }

        public double PixelScaleYum { get; set; }

        public string Comment { get; private set; } = string.Empty;

        public double ExposureStamp { get; private set; } = -1;

        public double GainStamp { get; private set; } = -1;

        public double BlacklevelStamp { get; private set; } = -1;

        public int OffsetX { get; private set; }

        public int OffsetY { get; private set; }

        public int OriginalBitsPerPixel { get; private set; }

        public double OriginalGamma { get; private set; } = 1;

        public ulong SequenceID { get; set; }

        public int AllocatedWidth => HasData ? Width : 0;

        public int AllocatedHeight => HasData ? Height : 0;

        /// <summary>
        /// The form the frame is saved in: its counts (RAW), or a TIFF image of them.
        /// </summary>
        public FrameDataType FrameDataStorageType { get; set; }

        /// <summary>
        /// Whether it has data; may be set for a frame that stands for a format.
        /// </summary>
        public bool HasData
        {
            get => _hasData ?? Data.Length > 0;
            set => _hasData = value;
        }

        public ProcessingStatus AutoX { get; set; }

        /// <summary>
        /// The largest value in Data.
        /// </summary>
        public int Peak { get; private set; }

        /// <summary>
        /// Takes a camera frame: raw counts of the format, shifted so full scale is about
        /// int.MaxValue. A sum of frames takes extraBits more than the format's bits, so its full
        /// scale is shifted less. The metadata of the earlier frame is dropped.
        /// </summary>
        public void Fill(IRawFrame format, int[] raw, long sequenceId, double exposure, int extraBits = 0, double gamma = 1)
        {
            Width = format.Width;
            Height = format.Height;
            BinningX = format.BinningX;
            PixelScaleXum = format.PixelScaleXum;
            OriginalBitsPerPixel = format.BitsPerPixel;
            OriginalGamma = gamma;
            NormalizedShift = Math.Max(31 - format.BitsPerPixel - extraBits, 0);
            TimeStamp = DateTime.Now;
            SequenceID = (ulong)sequenceId;
            ExposureStamp = exposure;
            var data = new int[raw.Length];
            for (int i = 0; i < raw.Length; i++)
            {
                data[i] = (int)Math.Max(Math.Min((long)raw[i] << NormalizedShift, int.MaxValue), int.MinValue);
            }

            SetData(data);
            ClearMetadata();
        }

        private void SetData(int[] data)
        {
            Data = data;
            long total = 0;
            int peak = 0;
            foreach (int value in data)
            {
                total += value;
                peak = Math.Max(peak, value);
            }

            Total = total;
            Peak = peak;
        }

        public bool TryGetMetadata<T>(FrameMetadataKey<T> key, out T value)
        {
            lock (_metadata)
            {
                if (_metadata.TryGetValue(key.Name, out object stored) && stored is T typed)
                {
                    value = typed;
                    return true;
                }
            }

            value = key.DefaultValue;
            return false;
        }

        public T? GetMetadata<T>(FrameMetadataKey<T> key) where T : struct
        {
            TryGetMetadata(key, out T value);
            return value;
        }

        public void SetMetadata<T>(FrameMetadataKey<T> key, T value)
        {
            lock (_metadata)
                _metadata[key.Name] = value;
        }

        public void ClearMetadata()
        {
            lock (_metadata)
                _metadata.Clear();
        }

        public IPersistentStateDictionary GetState()
        {
            var metadata = new PersistentStateDictionary();
            lock (_metadata)
            {
                foreach (var entry in _metadata)
                    metadata.Add(entry.Key, entry.Value);
            }

            object data = Data;
            if (FrameDataStorageType == FrameDataType.TiffFileImage && HasData)
                data = FrameTiff.Write(Width, Height, Data, NormalizedShift);
            else if (FrameDataStorageType == FrameDataType.TiffFileImage)
                data = new byte[0];

            return new PersistentStateDictionary
            {
                { nameof(Width), Width }, { nameof(Height), Height }, { DataKey, data }, { DataTypeKey, FrameDataStorageType },
                { nameof(NormalizedShift), NormalizedShift }, { nameof(TimeStamp), TimeStamp },
                { nameof(BinningX), BinningX }, { nameof(PixelScaleXum), PixelScaleXum },
                { nameof(Comment), Comment }, { nameof(ExposureStamp), ExposureStamp },
                { nameof(OriginalBitsPerPixel), OriginalBitsPerPixel }, { nameof(SequenceID), SequenceID },
                { nameof(AutoX), AutoX }, { MetadataKey, metadata }
            };
        }

        /// <summary>
        /// Reads a frame's state back; a TIFF image as its data (DataType TiffFileImage, e.g. an
        /// imported file's bytes) gives the frame the image's size, counts and scale.
        /// </summary>
        public void SetState(IPersistentStateDictionary state)
        {
            if (state == null)
                return;

            int[] data;
            int tiffWidth = 0, tiffHeight = 0, tiffBits = 0;
            if (state.TryGetValue(DataTypeKey, out FrameDataType dataType) && dataType == FrameDataType.TiffFileImage && state.TryGetValue(DataKey, out byte[] image))
                data = image.Length == 0 ? new int[0] : FrameTiff.Read(image, out tiffWidth, out tiffHeight, out tiffBits);
            else if (!state.TryGetValue(DataKey, out data))
                return;

            state.TryGetValue(nameof(Width), out int width);
            state.TryGetValue(nameof(Height), out int height);
            state.TryGetValue(nameof(NormalizedShift), out int shift);
            state.TryGetValue(nameof(TimeStamp), out DateTime timeStamp);
            state.TryGetValue(nameof(BinningX), out int binning);
            state.TryGetValue(nameof(PixelScaleXum), out double pixelScale);
            state.TryGetValue(nameof(Comment), out string comment);
            state.TryGetValue(nameof(ExposureStamp), out double exposure);
            state.TryGetValue(nameof(OriginalBitsPerPixel), out int bits);
            state.TryGetValue(nameof(SequenceID), out ulong sequenceId);
            state.TryGetValue(nameof(AutoX), out ProcessingStatus autoX);
            (Width, Height, NormalizedShift, TimeStamp, BinningX, PixelScaleXum) = (width, height, shift, timeStamp, binning, pixelScale);
            (Comment, ExposureStamp, OriginalBitsPerPixel, SequenceID, AutoX) = (comment ?? string.Empty, exposure, bits, sequenceId, autoX);
            if (tiffBits > 0)
            {
                (Width, Height, OriginalBitsPerPixel, NormalizedShift) = (tiffWidth, tiffHeight, tiffBits, 31 - tiffBits);
                for (int i = 0; i < data.Length; i++)
                    data[i] <<= NormalizedShift;
            }

            SetData(data);
            ClearMetadata();
            if (state.TryGetValue(MetadataKey, out IPersistentStateDictionary metadata))
            {
                lock (_metadata)
                {
                    foreach (var entry in metadata)
                        _metadata[entry.Key] = entry.Value;
                }
            }
        }
    }
}
