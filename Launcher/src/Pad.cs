/*
 * Polls up to four XInput controllers and ORs their button bits together. A left-stick push past
 * ±16000 sets the d-pad bits (1 up, 2 down, 4 left, 8 right), so the stick and the d-pad read the
 * same.
 */
using System.Runtime.InteropServices;

internal static class Pad
{
    /// <summary>
    /// Field order and sizes must match the native XInput state layout for the marshalled call.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)] private struct State
    {
        public uint Packet;
        public ushort Buttons;
        public byte LT, RT;
        public short LX, LY, RX, RY;
    }

    [DllImport("xinput1_4.dll")] private static extern int XInputGetState(int user, out State state);

    public static int Buttons()
    {
        var down = 0;
        for (int i = 0; i < 4; i++)
        {
            State state;
            // A nonzero result means that slot has no usable controller, so it is skipped.
            if (XInputGetState(i, out state) != 0) continue;
            var pressed = state.Buttons;
            if (state.LY > 16000) pressed |= 1; // Up
            if (state.LY < -16000) pressed |= 2; // Down
            if (state.LX < -16000) pressed |= 4; // Left
            if (state.LX > 16000) pressed |= 8; // Right
            down |= pressed;
        }
        return down;
    }
}
