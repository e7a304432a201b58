/*
 * Lists operating systems; zero means no value is set.
 */
namespace Welritra
{
    public enum OSType
    {
        None = 0,//没有值
        Windows = 1,
        Linux = 2,
    }
}
