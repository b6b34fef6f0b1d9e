/*
 * Keyframe animation of a screen rectangle. Keys are added in time order into a fixed-size array,
 * and Animate linearly interpolates position and size between the two keys around a given time.
 * The nested key type supplies componentwise arithmetic, so interpolation reads as low + (high -
 * low) * t.
 */
using JalleZo.Common;

namespace CLines
{
    class RectAnimator
    {
        public struct AnimKey
        {
            public int time;
            public URect rect;

            public AnimKey(int time, URect pos)
            {
                this.time = time;
                this.rect = pos;
            }

            public static AnimKey operator *(AnimKey k, float a)
            {
                return new AnimKey(k.time, new URect(k.rect.pos.X * a, k.rect.pos.Y * a,
                    k.rect.size.X * a, k.rect.size.Y * a));
            }

            /// <summary>
            /// The result keeps the left operand's time, as do - and *, so an interpolated key
            /// carries the lower key's time rather than the query time.
            /// </summary>
            public static AnimKey operator +(AnimKey a, AnimKey b)
            {
                return new AnimKey(a.time, new URect(a.rect.pos.X + b.rect.pos.X, a.rect.pos.Y + b.rect.pos.Y,
                    a.rect.size.X + b.rect.size.X, a.rect.size.Y + b.rect.size.Y));
            }

            public static AnimKey operator -(AnimKey a, AnimKey b)
            {
                return new AnimKey(a.time, new URect(a.rect.pos.X - b.rect.pos.X, a.rect.pos.Y - b.rect.pos.Y,
                    a.rect.size.X - b.rect.size.X, a.rect.size.Y - b.rect.size.Y));
            }
        }

        private AnimKey[] keys;
        /// <summary>
        /// Count of keys added so far. AddKey writes at this index, so adding more keys than the
        /// constructor's numKeys overruns the array.
        /// </summary>
        private int keysSet;

        public RectAnimator(int numKeys)
        {
            keys = new AnimKey[numKeys];
        }

        public bool IsActive(int time)
        {
            if (keysSet == 0)
                return false;

            // Active only from the first key's time through the last key added, both ends
            // included.
            return keys[0].time <= time && time <= keys[keysSet-1].time;
        }

        public void AddKey(URect pos, int time)
        {
            keys[keysSet++] = new AnimKey(time, pos);
        }

        public AnimKey Animate(int time)
        {
            // Outside the active range, whether before the first key or after the last, the first
            // key is returned.
            if (IsActive(time) == false)
                return keys[0];

            AnimKey lowKey = new AnimKey();
            AnimKey highKey = new AnimKey();
            bool found = false;

            for (int i=1; i < keys.Length; i++)
            {
                if (keys[i-1].time <= time && time <= keys[i].time)
                {
                    lowKey = keys[i-1];
                    highKey = keys[i];
                    found = true;
                    break;
                }
            }

            if (!found)
            {
                throw new ZennerixException("Invalid time!");
            }

            // Fraction of the way through the segment. A low key at 1000 with x 0 and a high key
            // at 1080 with x 40, queried at 1020, give 0.25 and x 10.
            float state = (float)(time - lowKey.time)/(highKey.time - lowKey.time);

            return lowKey + (highKey - lowKey)*state;
        }
    }
}
