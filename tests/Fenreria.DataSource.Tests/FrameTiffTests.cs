/*
 * Checks that a frame's pixels survive a trip through TIFF bytes. A frame filled with storage type
 * TiffFileImage puts a byte array in its state, and SetState on a fresh frame gives back the same
 * size, shift and data. A TIFF written with LibTiff (LZW, horizontal predictor, two rows per
 * strip) replaces a frame's data once its file bytes are put into the state. A frame holds counts
 * shifted left by NormalizedShift, so the tests shift right before comparing with the counts.
 */
using System;
using System.IO;
using System.Linq;
using BitMiracle.LibTiff.Classic;
using EvsaLix.Configuration;
using Fenreria.Interfaces;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Shared;
using Xunit;

namespace Fenreria.DataSource.Tests
{
    /// <summary>
    /// A frame's data as a TIFF image: saved in a data file's frame state (storage type
    /// TiffFileImage) and imported from a TIFF file (the frame data screen's import).
    /// </summary>
    public class FrameTiffTests
    {
        /// <summary>
        /// A 16-bit camera's frame, and a sum of 16 frames of an 8-bit camera (12-bit counts in
        /// 16-bit samples).
        /// </summary>
        [Theory]
        [InlineData(DataEncoding.Intel_16, 0, 65535)]
        [InlineData(DataEncoding.Intel_8, 4, 4095)]
        public void A_frame_saved_as_a_TIFF_reads_back_with_the_same_pixels(DataEncoding encoding, int extraBits, int fullScale)
        {
            // Three by two gives six pixels, one for each entry in counts.
            var format = new RawFrame(3, 2, encoding, 1, 1, BinType.Unsigned);
            // Covers zero, one, half scale, full scale and values below full scale.
            var counts = new[] { 0, 1, fullScale / 2, fullScale, 300, fullScale - 95 };
            var saved = new Frame();
            // For the 8-bit row, four extra bits make 4095 the full scale of a 16-frame sum.
            saved.Fill(format, counts, 1, 1.5, extraBits);
            saved.FrameDataStorageType = FrameDataType.TiffFileImage;

            var state = saved.GetState();
            // The state holds encoded bytes, not the int array.
            Assert.IsType<byte[]>(state[FrameState.Data.ToString()]);
            Assert.Equal(FrameDataType.TiffFileImage, state[FrameState.DataType.ToString()]);

            var restored = new Frame();
            restored.SetState(state);

            Assert.Equal(3, restored.Width);
            Assert.Equal(2, restored.Height);
            Assert.Equal(saved.NormalizedShift, restored.NormalizedShift);
            Assert.Equal(saved.Data, restored.Data);
            // Shifting the stored data right by NormalizedShift gives back the counts passed to
            // Fill.
            Assert.Equal(counts, restored.Data.Select(v => v >> restored.NormalizedShift));
        }

        [Theory]
        [InlineData(16)]
        [InlineData(8)]
        public void A_TIFF_file_written_with_LZW_imports_into_a_frame(int bitsPerSample)
        {
            const int width = 5, height = 4;
            // The steps keep every value inside its sample: 19 × 13 = 247 fits a byte and 19 ×
            // 3001 = 57019 fits a 16-bit sample.
            var pixels = Enumerable.Range(0, width * height).Select(i => i * (bitsPerSample == 8 ? 13 : 3001)).ToArray();
            // GetTempFileName creates an empty file, and Tiff.Open in "w" mode writes over it.
            var path = Path.GetTempFileName();
            try
            {
                // Disposing the Tiff closes the file before its bytes are read.
                using (var tiff = Tiff.Open(path, "w"))
                {
                    tiff.SetField(TiffTag.IMAGEWIDTH, width);
                    tiff.SetField(TiffTag.IMAGELENGTH, height);
                    tiff.SetField(TiffTag.SAMPLESPERPIXEL, 1);
                    tiff.SetField(TiffTag.BITSPERSAMPLE, bitsPerSample);
                    tiff.SetField(TiffTag.PHOTOMETRIC, Photometric.MINISBLACK);
                    tiff.SetField(TiffTag.COMPRESSION, Compression.LZW);
                    tiff.SetField(TiffTag.PREDICTOR, Predictor.HORIZONTAL);
                    // Four rows at two per strip give two strips.
                    tiff.SetField(TiffTag.ROWSPERSTRIP, 2);
                    for (int y = 0; y < height; y++)
                    {
                        var row = pixels.Skip(y * width).Take(width).ToArray();
                        // 8-bit samples take one byte each; 16-bit samples take two bytes each
                        // from BitConverter.
                        var bytes = bitsPerSample == 8
                            ? row.Select(v => (byte)v).ToArray()
                            : row.SelectMany(v => BitConverter.GetBytes((ushort)v)).ToArray();
                        tiff.WriteScanline(bytes, y);
                    }
                }

                // As the frame data screen imports a file: its bytes replace the frame's data.
                var frame = new Frame();
                // The frame starts as 2×2, so the checks show that the import replaces its size.
                frame.Fill(new RawFrame(2, 2, DataEncoding.Intel_16, 1, 1, BinType.Unsigned), new[] { 1, 2, 3, 4 }, 1, 1.0);
                var state = ((IPersistent)frame).GetState();
                state[FrameState.Data.ToString()] = File.ReadAllBytes(path);
                state[FrameState.DataType.ToString()] = FrameDataType.TiffFileImage;
                ((IPersistent)frame).SetState(state);

                Assert.Equal(width, frame.Width);
                Assert.Equal(height, frame.Height);
                Assert.Equal(bitsPerSample, frame.OriginalBitsPerPixel);
                // The shift is 15 for 16-bit files and 23 for 8-bit files.
                Assert.Equal(31 - bitsPerSample, frame.NormalizedShift);
                Assert.Equal(pixels, frame.Data.Select(v => v >> frame.NormalizedShift));
                // For example, the 16-bit peak is 57019 << 15 = 1,868,398,592 and the 8-bit peak
                // is 247 << 23 = 2,071,986,176; both fit in an int.
                Assert.Equal(pixels.Max() << frame.NormalizedShift, frame.Peak);
            }
            finally
            {
                // The temp file is removed even when an assertion fails.
                File.Delete(path);
            }
        }
    }
}
