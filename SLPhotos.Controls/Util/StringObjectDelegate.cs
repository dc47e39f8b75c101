/*
 * Callback signatures, with no arguments or with any number of object arguments.
 */
namespace SLPhotos.Controls.Util
{
    public delegate void CallBackFunc();
    public delegate void CallBackFuncWithParms(params object[] parms);
}
