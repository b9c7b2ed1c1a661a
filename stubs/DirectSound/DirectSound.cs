/*
 * Stand-in for Managed DirectX DirectSound (Microsoft.DirectX.DirectSound).
 *
 * No sound device is rebuilt here: this assembly has only the few members
 * that CalsaLio's GraphicsScreen calls, so that it builds and runs where
 * Managed DirectX cannot be had.  A SecondaryBuffer drops the samples that
 * are written to it and Play returns at once without making a sound.
 */
using System;

namespace Microsoft.DirectX.DirectSound
{
    public enum CooperativeLevel
    {
        Normal = 1
    }

    public enum WaveFormatTag
    {
        Pcm = 1
    }

    public enum LockFlag
    {
        EntireBuffer = 2
    }

    public enum BufferPlayFlags
    {
        Default = 0
    }

    /**
     * the sound device; never fails
     */
    public class Device
    {
        public Device()
        {
        }

        public void SetCooperativeLevel(IntPtr owner, CooperativeLevel level)
        {
        }
    }

    /**
     * the format of the samples
     */
    public struct WaveFormat
    {
        public int SamplesPerSecond { get; set; }
        public short Channels { get; set; }
        public WaveFormatTag FormatTag { get; set; }
        public short BitsPerSample { get; set; }
        public short BlockAlign { get; set; }
        public int AverageBytesPerSecond { get; set; }
    }

    /**
     * the description of a buffer to create
     */
    public class BufferDescription
    {
        public BufferDescription(WaveFormat format)
        {
        }

        public bool DeferLocation { get; set; }
        public int BufferBytes { get; set; }
        public bool GlobalFocus { get; set; }
    }

    /**
     * a buffer of samples; drops what is written, plays silently
     */
    public class SecondaryBuffer : IDisposable
    {
        public SecondaryBuffer(BufferDescription description, Device device)
        {
        }

        public void Write(int bufferStartingLocation, Array data, LockFlag flags)
        {
        }

        public void Play(int priority, BufferPlayFlags flags)
        {
        }

        public void Stop()
        {
        }

        public void Dispose()
        {
        }
    }
}
