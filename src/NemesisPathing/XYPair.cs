/*
 * Mutable grid coordinate, shared by reference and reused through Astar's pool. It carries a
 * cached y*1024+x hash and the wall, gate or partial-block event that ReconstructPath assigns.
 */
using System.IO;

namespace NemesisPathing
{
    public class XYPair
    {
        public enum PositionEvent
        {
            NoEvent,
            Gate,
            PartialBlock,
            Wall
        };

        public short x;
        public short y;
        public uint hash;
        public PositionEvent positionEvent;

        public XYPair()
        {
            positionEvent = PositionEvent.NoEvent;
        }

        public XYPair(int inx, int iny)
        {
            x = (short)inx;
            y = (short)iny;
            hash = Path.GenerateHash(this);
            positionEvent = PositionEvent.NoEvent;
        }
    }
}
