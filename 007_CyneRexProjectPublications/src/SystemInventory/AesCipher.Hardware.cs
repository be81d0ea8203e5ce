using System;
using System.Collections;
using System.Management;
using static SystemInventory.AesCipher.InvokeHelpers;
namespace SystemInventory
{
    internal sealed partial class AesCipher
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static string GetProcessorId()
        {
            if (!decodedReady03)
            {
                decodedReady03 = true;
                try
                {
                    ArrayList arrayList = new ArrayList();
                    ManagementObjectSearcher managementObjectSearcher = new ManagementObjectSearcher((string)GetText(1192));
                    ManagementObjectCollection.ManagementObjectEnumerator enumerator = ((ManagementObjectCollection)SearcherGet(managementObjectSearcher)).GetEnumerator();
                    try
                    {
                        while (enumerator.MoveNext())
                        {
                            ManagementObject managementObject = (ManagementObject)GetCurrentObject(enumerator);
                            if (managementObject[(string)GetText(1254)] == null)
                            {
                                continue;
                            }
                            if (GetPropertyValue(managementObject, GetText(1140)) == null || !StringMatches(GetPropertyValue(managementObject, GetText(1140)).ToString(), GetText(1170)))
                            {
                                continue;
                            }
                            if (!(GetPropertyValue(managementObject, GetText(1140)).ToString() != (string)GetText(1180)))
                            {
                                continue;
                            }
                            if (managementObject[(string)GetText(1096)] != null && StringEquals(GetPropertyValue(managementObject, GetText(1096)).ToString(), GetText(1274)))
                            {
                                continue;
                            }
                            object obj = GetPropertyValue(managementObject, GetText(1308));
                            if (obj != null && !StringEquals(TrimText(obj.ToString()), string.Empty) && CharAt(obj.ToString(), 0) != GetChar(31))
                            {
                                cachedProcessorId = obj.ToString().Trim();
                                return cachedProcessorId;
                            }
                            arrayList.Add((object)GetPropertyValue(managementObject, GetText(1254)).ToString());
                        }
                    }
                    finally
                    {
                        if (enumerator != null)
                        {
                            ((IDisposable)enumerator).Dispose();
                        }
                    }
                    managementObjectSearcher = new ManagementObjectSearcher((string)GetText(1336));
                    ManagementObjectCollection managementObjectCollection = managementObjectSearcher.Get();
                    IEnumerator enumerator2 = (IEnumerator)GetListEnumerator(arrayList);
                    try
                    {
                        while (enumerator2.MoveNext())
                        {
                            string text = (string)GetCurrentItem(enumerator2);
                            ManagementObjectCollection.ManagementObjectEnumerator enumerator3 = (ManagementObjectCollection.ManagementObjectEnumerator)GetCollectionEnumerator(managementObjectCollection);
                            try
                            {
                                while (MoveNextObject(enumerator3))
                                {
                                    ManagementObject managementObject2 = (ManagementObject)GetCurrentObject(enumerator3);
                                    if (GetPropertyValue(managementObject2, GetText(1406)) == null)
                                    {
                                        continue;
                                    }
                                    string text2 = GetPropertyValue(managementObject2, GetText(1406)).ToString();
                                    if (!StringEquals(text2, text))
                                    {
                                        continue;
                                    }
                                    if (GetPropertyValue(managementObject2, GetText(1308)) == null)
                                    {
                                        continue;
                                    }
                                    object obj2 = GetPropertyValue(managementObject2, GetText(1308));
                                    if (obj2 == null || StringEquals(obj2.ToString(), string.Empty))
                                    {
                                        break;
                                    }
                                    if (obj2.ToString()[0] == GetChar(31))
                                    {
                                        break;
                                    }
                                    cachedProcessorId = (string)ReplaceText(TrimText(obj2.ToString()), GetText(320), "");
                                    return cachedProcessorId;
                                }
                            }
                            finally
                            {
                                if (enumerator3 != null)
                                {
                                    DisposeObject(enumerator3);
                                }
                            }
                        }
                    }
                    finally
                    {
                        IDisposable disposable = enumerator2 as IDisposable;
                        if (disposable != null)
                        {
                            DisposeObject(disposable);
                        }
                    }
                }
                catch
                {
                    cachedProcessorId = "";
                }
                return "";
            }
            return cachedProcessorId;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static string GetSystemSerial()
        {
            if (!decodedReady04)
            {
                decodedReady04 = true;
                try
                {
                    cachedSystemSerial = (string)QuerySystemSerial();
                }
                catch
                {
                    cachedSystemSerial = (string)GetText(1416);
                }
            }
            return cachedSystemSerial;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static string GetBaseBoardSerial()
        {
            if (baseBoardResolved)
            {
                return cachedBaseBoardSerial;
            }
            baseBoardResolved = true;
            try
            {
                ArrayList arrayList = new ArrayList();
                ManagementObjectCollection.ManagementObjectEnumerator enumerator = (ManagementObjectCollection.ManagementObjectEnumerator)GetCollectionEnumerator(new ManagementObjectSearcher((string)GetText(1192)).Get());
                try
                {
                    while (MoveNextObject(enumerator))
                    {
                        ManagementObject managementObject = (ManagementObject)GetCurrentObject(enumerator);
                        if (GetPropertyValue(managementObject, GetText(1254)) != null && GetPropertyValue(managementObject, GetText(1140)) != null && StringMatches(GetPropertyValue(managementObject, GetText(1140)).ToString(), GetText(1170)) && StringMatches(managementObject[(string)GetText(1140)].ToString(), GetText(1180)))
                        {
                            AddToList(arrayList, GetPropertyValue(managementObject, GetText(1254)).ToString());
                        }
                    }
                }
                finally
                {
                    if (enumerator != null)
                    {
                        DisposeObject(enumerator);
                    }
                }
                ManagementObjectCollection managementObjectCollection = (ManagementObjectCollection)SearcherGet(new ManagementObjectSearcher((string)GetText(1336)));
                IEnumerator enumerator2 = (IEnumerator)GetListEnumerator(arrayList);
                try
                {
                    while (enumerator2.MoveNext())
                    {
                        string text = (string)GetCurrentItem(enumerator2);
                        ManagementObjectCollection.ManagementObjectEnumerator enumerator3 = managementObjectCollection.GetEnumerator();
                        try
                        {
                            while (enumerator3.MoveNext())
                            {
                                ManagementObject managementObject2 = (ManagementObject)GetCurrentObject(enumerator3);
                                if (GetPropertyValue(managementObject2, GetText(1406)) == null || !StringEquals(GetPropertyValue(managementObject2, GetText(1406)).ToString(), text) || GetPropertyValue(managementObject2, GetText(1308)) == null)
                                {
                                    continue;
                                }
                                object obj = GetPropertyValue(managementObject2, GetText(1308));
                                if (obj == null || StringEquals(obj.ToString(), string.Empty) || CharAt(obj.ToString(), 0) == GetChar(31))
                                {
                                    break;
                                }
                                cachedBaseBoardSerial = obj.ToString().Trim();
                                return cachedBaseBoardSerial;
                            }
                        }
                        finally
                        {
                            if (enumerator3 != null)
                            {
                                enumerator3.Dispose();
                            }
                        }
                    }
                }
                finally
                {
                    IDisposable disposable = enumerator2 as IDisposable;
                    if (disposable != null)
                    {
                        disposable.Dispose();
                    }
                }
            }
            catch
            {
                cachedBaseBoardSerial = "";
            }
            return "";
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static string GetSystemUuid()
        {
            if (!decodedReady06)
            {
                try
                {
                    string text = string.Empty;
                    ManagementClass managementClass = new ManagementClass((string)GetText(908));
                    ManagementObjectCollection managementObjectCollection = managementClass.GetInstances();
                    ManagementObjectCollection.ManagementObjectEnumerator enumerator = managementObjectCollection.GetEnumerator();
                    try
                    {
                        ManagementObject current;
                        while (MoveNextObject(enumerator))
                        {
                            current = (ManagementObject)(object)enumerator.Current;
                            if (!(text == string.Empty))
                            {
                                continue;
                            }
                            try
                            {
                                text = GetDataValue(((PropertyDataCollection)GetProperties(current))[(string)GetText(964)]).ToString();
                                if (TextLength(text) == 0)
                                {
                                    text = string.Empty;
                                }
                                else
                                {
                                    break;
                                }
                            }
                            catch
                            {
                            }
                        }
                    }
                    finally
                    {
                        if (enumerator != null)
                        {
                            DisposeObject(enumerator);
                        }
                    }
                    cachedSystemUuid = text;
                }
                catch
                {
                }
                decodedReady06 = true;
            }
            if (StringEquals(cachedSystemUuid, string.Empty))
            {
                cachedSystemUuid = "";
            }
            return cachedSystemUuid;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static string GetDiskSerial2()
        {
            if (!decodedReady07)
            {
                string text = string.Empty;
                try
                {
                    ManagementClass managementClass = new ManagementClass((string)GetText(1450));
                    ManagementObjectCollection managementObjectCollection = (ManagementObjectCollection)GetClassInstances(managementClass);
                    ManagementObjectCollection.ManagementObjectEnumerator enumerator = (ManagementObjectCollection.ManagementObjectEnumerator)GetCollectionEnumerator(managementObjectCollection);
                    try
                    {
                        ManagementObject current;
                        while (MoveNextObject(enumerator))
                        {
                            current = (ManagementObject)(object)enumerator.Current;
                            if (!(text == string.Empty))
                            {
                                continue;
                            }
                            try
                            {
                                string text2 = GetDataValue(GetPropertyData(GetProperties(current), GetText(1308))).ToString();
                                text = text2;
                                if (TextLength(text) == 0)
                                {
                                    text = string.Empty;
                                }
                                else
                                {
                                    break;
                                }
                            }
                            catch
                            {
                            }
                        }
                    }
                    finally
                    {
                        if (enumerator != null)
                        {
                            DisposeObject(enumerator);
                        }
                    }
                }
                catch
                {
                }
                cachedDiskSerial = text;
                decodedReady07 = true;
            }
            if (StringEquals(cachedDiskSerial, string.Empty))
            {
                cachedDiskSerial = "";
            }
            return cachedDiskSerial;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static string GetMacAddress()
        {
            if (!decodedReady08)
            {
                try
                {
                    string text = string.Empty;
                    ManagementClass managementClass = new ManagementClass(DataTransformer.ByteProcessor.Decode(1492));
                    ManagementObjectCollection managementObjectCollection = managementClass.GetInstances();
                    ManagementObjectCollection.ManagementObjectEnumerator enumerator = (ManagementObjectCollection.ManagementObjectEnumerator)GetCollectionEnumerator(managementObjectCollection);
                    try
                    {
                        ManagementObject managementObject;
                        while (MoveNextObject(enumerator))
                        {
                            managementObject = (ManagementObject)GetCurrentObject(enumerator);
                            if (!(text == string.Empty))
                            {
                                break;
                            }
                            try
                            {
                                if (managementObject[(string)GetText(1562)] != null)
                                {
                                    if ((bool)GetPropertyValue(managementObject, GetText(1562)))
                                    {
                                        if (GetPropertyValue(managementObject, GetText(1584)) != null)
                                        {
                                            text = GetPropertyValue(managementObject, GetText(1584)).ToString();
                                            text = (string)ReplaceText(text, GetText(1608), "");
                                        }
                                    }
                                }
                            }
                            catch
                            {
                            }
                        }
                    }
                    finally
                    {
                        if (enumerator != null)
                        {
                            DisposeObject(enumerator);
                        }
                    }
                    cachedMacAddress = text;
                }
                catch
                {
                }
                decodedReady08 = true;
            }
            if (StringEquals(cachedMacAddress, string.Empty))
            {
                cachedMacAddress = "";
            }
            return cachedMacAddress;
        }
    }
}
