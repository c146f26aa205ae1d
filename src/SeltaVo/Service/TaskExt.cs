/*
 * Delay waits as Task.Delay does until SetUnitTest is called; after that, every Delay completes
 * immediately.
 */
using System;
using System.Threading.Tasks;

namespace SeltaVo.Service
{
  public static class TaskExt
  {
    private static bool _isInUnitTest;

    public static void SetUnitTest()
    {
      _isInUnitTest = true;
    }

    public static async Task Delay(int miliSecondsDelay)
    {
      if (!_isInUnitTest)
      {
        await Task.Delay(miliSecondsDelay);
      }
    }
  }
}
