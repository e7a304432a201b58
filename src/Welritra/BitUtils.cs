using System;

namespace Welritra
{
    public static class BitUtils
    {
        /// <summary>
        /// 判断某个整数是否设置了某个第二进制位(1-32)
        /// </summary>
        /// <param name="value"></param>
        /// <param name="bit">表示第几bit，从1到32</param>
        /// <returns></returns>
        public static bool IsBitSet(UInt32 value, Int32 bit)
        {
            UInt32 mask = (UInt32)(1 << (bit - 1));
            if ((value & mask) != 0)
            {
                return true;
            }

            return false;
        }


        /// <summary>
        /// 判断某个整数是否设置了某个第二进制位(1-64)
        /// </summary>
        /// <param name="value"></param>
        /// <param name="bit">表示第几bit，从1到64</param>
        /// <returns></returns>
        public static bool IsBitSet(UInt64 value, Int32 bit)
        {
            UInt64 mask = 1UL << (bit - 1);
            if ((value & mask) != 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// 将某个整数设置某个第二进制位(1-32)的值为1
        /// </summary>
        /// <param name="value"></param>
        /// <param name="bit">表示第几bit，从1到32</param>
        /// <returns></returns>
        public static UInt32 BitSet(UInt32 value, Int32 bit)
        {
            UInt32 mask = (UInt32)(1 << (bit - 1));
            value |= mask;
            return value;
        }

        /// <summary>
        /// 将某个整数设置某个第二进制位(1-64)的值为1
        /// </summary>
        /// <param name="value"></param>
        /// <param name="bit">表示第几bit，从1到64</param>
        /// <returns></returns>
        public static UInt64 BitSet(UInt64 value, Int32 bit)
        {
            UInt64 mask = 1UL << (bit - 1);
            value |= mask;
            return value;
        }

        /// <summary>
        /// 将某个整数设置某个第二进制位(1-32)的值为0
        /// </summary>
        /// <param name="value"></param>
        /// <param name="bit">表示第几bit，从1到32</param>
        /// <returns></returns>
        public static UInt32 BitClear(UInt32 value, Int32 bit)
        {
            UInt32 mask = (UInt32)(1 << (bit - 1));
            value &= ~mask;
            return value;
        }

        /// <summary>
        /// 将某个整数设置某个第二进制位(1-64)的值为0
        /// </summary>
        /// <param name="value"></param>
        /// <param name="bit">表示第几bit，从1到64</param>
        /// <returns></returns>
        public static UInt64 BitClear(UInt64 value, Int32 bit)
        {
            UInt64 mask = 1UL << (bit - 1);
            value &= ~mask;
            return value;
        }

    }
}
