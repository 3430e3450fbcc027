/*
 * Helpers for spreadsheet-style column letters, window redraw and the current app domain.
 * ToColumnLabel turns a 1-based number into letters. SuspendRedraw and ResumeRedraw send the same
 * window message with wParam 0 and then 1, so they are meant to be called in pairs.
 * SetInternetZoneEvidence uses reflection to replace the domain's evidence with Internet-zone
 * evidence.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Policy;
using System.Threading;

namespace Addressing
{
  internal static class WindowNativeMethods
  {
    [DllImport("user32.dll", EntryPoint = "SendMessage", CharSet = CharSet.Auto)]
    [SecuritySafeCritical]
    public static extern IntPtr SendMessage(IntPtr windowHandle, uint message, int wParam, int lParam);

    public static string ToColumnLabel(int columnNumber)
    {
      List<char> charList = new List<char>();
      // The decrement before each digit gives base 26 with no zero digit. For example, 28 becomes
      // 27, giving 'B', and 27 / 26 = 1 then becomes 0, giving 'A'; reversed, that is "AB". 26
      // gives only "Z", and zero or a negative number gives an empty string.
      while (columnNumber > 0)
      {
        --columnNumber;
        charList.Add((char) (65 + columnNumber % 26));
        columnNumber /= 26;
      }
      charList.Reverse();
      return string.Join("", charList);
    }

    [SecuritySafeCritical]
    public static void SuspendRedraw(IntPtr windowHandle)
    {
      WindowNativeMethods.SendMessage(windowHandle, 11U, 0, 0);
    }

    [SecuritySafeCritical]
    public static void ResumeRedraw(IntPtr windowHandle)
    {
      WindowNativeMethods.SendMessage(windowHandle, 11U, 1, 0);
    }

    public static void SetInternetZoneEvidence()
    {
      Evidence evidence = new Evidence();
      evidence.AddHostEvidence<Zone>(new Zone(SecurityZone.Internet));
      AppDomain domain = Thread.GetDomain();
      domain.GetType().GetField("_SecurityIdentity", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(domain, evidence);
    }
  }
}
