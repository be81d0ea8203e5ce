/*
 * Turns each base-service operation into a text command for a remote instance and turns its reply
 * back into a .NET value. Every method follows the same order: clear the instance's error flag,
 * and if the instance is void, set the flag and return a default result without sending anything.
 * Otherwise it builds a message from the instance address, a command name and alternating argument
 * name/value strings. It sends that message and blocks until an answer or a timeout, then lets
 * ZPConverter parse the answer and report whether the exchange failed. The error flag left on the
 * instance is how callers learn the outcome.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using CyneRex.CommandCenter;

namespace CyneRex.Communication.BaseService
{
    /// <summary>
    /// Extension methods on Instance, internal to this assembly. Each method's name is also the
    /// command identifier it sends.
    /// </summary>
    internal static class InstanceExtensions
    {
        /// <summary>
        /// Void commands still convert the answer to a string, only to learn whether the reply
        /// signals an error; the text itself is dropped.
        /// </summary>
        public static void BaseService_ActivateForm(this Instance instance, int port)
        {
            // Cleared first so the flag reflects this call alone, not an earlier one.
            instance.SetErrorDetected(false);
            // A void instance has nothing to send to, so the call counts as failed without any
            // message going out.
            if (!instance.IsVoid)
            {
                // One name/value pair; port 5000 becomes the pair "port", "5000".
                string commandString = CommandTransfer.CreateMessage(instance.Address, "BaseService_ActivateForm", "port", port.ToString());
                // Blocks until the remote side replies or the transfer times out. timeoutExceeded
                // is handed to the converter together with the transfer, so the converter can
                // account for a timeout when it sets errorFlag.
                string answer = instance.Transfer.SendMessageWait(commandString, out Boolean timeoutExceeded);
                ZPConverter.ConvertToString(answer, instance.Transfer, timeoutExceeded, out Boolean errorFlag);
                instance.SetErrorDetected(errorFlag);
            }
            else
            {
                instance.SetErrorDetected(true);
            }
        }

        public static void BaseService_CloseForm(this Instance instance, int port)
        {
            instance.SetErrorDetected(false);
            if (!instance.IsVoid)
            {
                string commandString = CommandTransfer.CreateMessage(instance.Address, "BaseService_CloseForm", "port", port.ToString());
                string answer = instance.Transfer.SendMessageWait(commandString, out Boolean timeoutExceeded);
                ZPConverter.ConvertToString(answer, instance.Transfer, timeoutExceeded, out Boolean errorFlag);
                instance.SetErrorDetected(errorFlag);
            }
            else
            {
                instance.SetErrorDetected(true);
            }
        }

        /// <summary>
        /// On a void instance, false is returned with the error flag set, so callers must read the
        /// flag to tell a failure from a real negative answer.
        /// </summary>
        public static Boolean BaseService_Contains(this Instance instance, int port)
        {
            instance.SetErrorDetected(false);
            if (!instance.IsVoid)
            {
                string commandString = CommandTransfer.CreateMessage(instance.Address, "BaseService_Contains", "port", port.ToString());
                string answer = instance.Transfer.SendMessageWait(commandString, out Boolean timeoutExceeded);
                Boolean result = ZPConverter.ConvertToBoolean(answer, instance.Transfer, timeoutExceeded, out Boolean errorFlag);
                instance.SetErrorDetected(errorFlag);
                return result;
            }
            else
            {
                instance.SetErrorDetected(true);
            }
            return false;
        }

        public static int BaseService_Count(this Instance instance)
        {
            instance.SetErrorDetected(false);
            if (!instance.IsVoid)
            {
                // An empty name and value stand for a command with no arguments; HideServerForms
                // and TestConnection use the same form.
                string commandString = CommandTransfer.CreateMessage(instance.Address, "BaseService_Count", "", "");
                string answer = instance.Transfer.SendMessageWait(commandString, out Boolean timeoutExceeded);
                int result = ZPConverter.ConvertToInt(answer, instance.Transfer, timeoutExceeded, out Boolean errorFlag);
                instance.SetErrorDetected(errorFlag);
                return result;
            }
            else
            {
                instance.SetErrorDetected(true);
            }
            // default here is 0, which looks like an empty count; only the error flag marks it as
            // a failure.
            return default;
        }

        public static void BaseService_CreateForm(this Instance instance, int port, Point location, Size size)
        {
            instance.SetErrorDetected(false);
            if (!instance.IsVoid)
            {
                // Arguments form one flat array alternating names and values. For example, port
                // 5000 with location (10, 20) and size 300x200 becomes port, 5000, locationX, 10,
                // locationY, 20, sizeWidth, 300, sizeHeight, 200.
                string commandString = CommandTransfer.CreateMessage(instance.Address,
                                                                     commandID: "BaseService_CreateForm",
                                                                     args: new string[] { "port", port.ToString(),
                                                                                          "locationX", location.X.ToString(),
                                                                                          "locationY", location.Y.ToString(),
                                                                                          "sizeWidth", size.Width.ToString(),
                                                                                          "sizeHeight", size.Height.ToString() });
                string answer = instance.Transfer.SendMessageWait(commandString, out Boolean timeoutExceeded);
                ZPConverter.ConvertToString(answer, instance.Transfer, timeoutExceeded, out Boolean errorFlag);
                instance.SetErrorDetected(errorFlag);
            }
            else
            {
                instance.SetErrorDetected(true);
            }
        }

        public static IntPtr BaseService_GetHandle(this Instance instance, int port)
        {
            instance.SetErrorDetected(false);
            if (!instance.IsVoid)
            {
                string commandString = CommandTransfer.CreateMessage(instance.Address, "BaseService_GetHandle", "port", port.ToString());
                string answer = instance.Transfer.SendMessageWait(commandString, out Boolean timeoutExceeded);
                // The reply is read as an int before being wrapped, so only handle values in the
                // 32-bit range survive the round trip.
                IntPtr result = new IntPtr(ZPConverter.ConvertToInt(answer, instance.Transfer, timeoutExceeded, out Boolean errorFlag));
                instance.SetErrorDetected(errorFlag);
                return result;
            }
            else
            {
                instance.SetErrorDetected(true);
            }
            return IntPtr.Zero;
        }

        public static byte[] BaseService_GetInstanceSnapshot(this Instance instance, int port, out Size instanceSize)
        {
            // Assigned up front because an out parameter must be set on every path, including the
            // void path and the malformed-reply path.
            instanceSize = Size.Empty;
            instance.SetErrorDetected(false);
            if (!instance.IsVoid)
            {
                string commandString = CommandTransfer.CreateMessage(instance.Address, "BaseService_GetInstanceSnapshot", "port", port.ToString());
                string answer = instance.Transfer.SendMessageWait(commandString, out Boolean timeoutExceeded);
                // The flag from reading the reply text is stored before any further parsing. The
                // later steps can only add an error, never clear this one.
                string result = ZPConverter.ConvertToString(answer, instance.Transfer, timeoutExceeded, out Boolean errorFlag);
                instance.SetErrorDetected(errorFlag);
                // Splits at the first line break only, so any line breaks inside the data stay in
                // the second part. Both CRLF and LF line endings are accepted.
                string[] split = result.Split(new string[] { "\r\n", "\n" }, 2, StringSplitOptions.None);
                // A reply without any line break falls through to the null return. instanceSize
                // then stays Size.Empty, and the error flag keeps only what the string conversion
                // reported.
                if (split.Length == 2)
                {
                    // The first line is parsed as a Point and cast to Size, so X becomes the width
                    // and Y the height.
                    instanceSize = (Size)ZPConverter.ConvertToPoint(split[0], instance.Transfer, timeoutExceeded, out errorFlag);
                    if (errorFlag)
                    {
                        instance.SetErrorDetected(true);
                    }
                    // errorFlag is reused here. A failure sets the instance flag again, while a
                    // success leaves any earlier failure standing.
                    byte[] snapshotResult = ZPConverter.ConvertToByteArray(split[1], instance.Transfer, timeoutExceeded, out errorFlag);
                    if (errorFlag)
                    {
                        instance.SetErrorDetected(true);
                    }
                    // The array is returned even when a conversion flagged an error, so the error
                    // flag has to be checked before the data is used.
                    return snapshotResult;
                }
            }
            else
            {
                instance.SetErrorDetected(true);
            }
            return null;
        }

        /// <summary>
        /// Same exchange as GetHandle; only the command name differs, and the reply is again
        /// limited to the int range.
        /// </summary>
        public static IntPtr BaseService_GetServerFormHandle(this Instance instance, int port)
        {
            instance.SetErrorDetected(false);
            if (!instance.IsVoid)
            {
                string commandString = CommandTransfer.CreateMessage(instance.Address, "BaseService_GetServerFormHandle", "port", port.ToString());
                string answer = instance.Transfer.SendMessageWait(commandString, out Boolean timeoutExceeded);
                IntPtr result = new IntPtr(ZPConverter.ConvertToInt(answer, instance.Transfer, timeoutExceeded, out Boolean errorFlag));
                instance.SetErrorDetected(errorFlag);
                return result;
            }
            else
            {
                instance.SetErrorDetected(true);
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// Point.Empty, which is (0, 0), comes back for a void instance. That is also a valid
        /// location, so only the error flag separates the two cases.
        /// </summary>
        public static Point BaseService_GetServerFormLocation(this Instance instance, int port)
        {
            instance.SetErrorDetected(false);
            if (!instance.IsVoid)
            {
                string commandString = CommandTransfer.CreateMessage(instance.Address, "BaseService_GetServerFormLocation", "port", port.ToString());
                string answer = instance.Transfer.SendMessageWait(commandString, out Boolean timeoutExceeded);
                Point result = ZPConverter.ConvertToPoint(answer, instance.Transfer, timeoutExceeded, out Boolean errorFlag);
                instance.SetErrorDetected(errorFlag);
                return result;
            }
            else
            {
                instance.SetErrorDetected(true);
            }
            return Point.Empty;
        }

        public static void BaseService_HideServerForm(this Instance instance, int port)
        {
            instance.SetErrorDetected(false);
            if (!instance.IsVoid)
            {
                string commandString = CommandTransfer.CreateMessage(instance.Address, "BaseService_HideServerForm", "port", port.ToString());
                string answer = instance.Transfer.SendMessageWait(commandString, out Boolean timeoutExceeded);
                ZPConverter.ConvertToString(answer, instance.Transfer, timeoutExceeded, out Boolean errorFlag);
                instance.SetErrorDetected(errorFlag);
            }
            else
            {
                instance.SetErrorDetected(true);
            }
        }

        /// <summary>
        /// Sends no port argument at all, unlike HideServerForm, which names a single port.
        /// </summary>
        public static void BaseService_HideServerForms(this Instance instance)
        {
            instance.SetErrorDetected(false);
            if (!instance.IsVoid)
            {
                string commandString = CommandTransfer.CreateMessage(instance.Address, "BaseService_HideServerForms", "", "");
                string answer = instance.Transfer.SendMessageWait(commandString, out Boolean timeoutExceeded);
                ZPConverter.ConvertToString(answer, instance.Transfer, timeoutExceeded, out Boolean errorFlag);
                instance.SetErrorDetected(errorFlag);
            }
            else
            {
                instance.SetErrorDetected(true);
            }
        }

        public static void BaseService_ProcessStarted(this Instance instance, IEnumerable<int> ids)
        {
            instance.SetErrorDetected(false);
            if (!instance.IsVoid)
            {
                // Ids are joined with semicolons into one value, so 12 and 34 become "12;34". An
                // empty sequence is sent as an empty value.
                string commandString = CommandTransfer.CreateMessage(instance.Address, "BaseService_ProcessStarted", "ids", String.Join(";", ids));
                string answer = instance.Transfer.SendMessageWait(commandString, out Boolean timeoutExceeded);
                ZPConverter.ConvertToString(answer, instance.Transfer, timeoutExceeded, out Boolean errorFlag);
                instance.SetErrorDetected(errorFlag);
            }
            else
            {
                instance.SetErrorDetected(true);
            }
        }

        public static void BaseService_ProcessStopped(this Instance instance, int pid)
        {
            instance.SetErrorDetected(false);
            if (!instance.IsVoid)
            {
                // The single argument is named "pid" rather than "port", so the remote side
                // receives a process id here.
                string commandString = CommandTransfer.CreateMessage(instance.Address, "BaseService_ProcessStopped", "pid", pid.ToString());
                string answer = instance.Transfer.SendMessageWait(commandString, out Boolean timeoutExceeded);
                ZPConverter.ConvertToString(answer, instance.Transfer, timeoutExceeded, out Boolean errorFlag);
                instance.SetErrorDetected(errorFlag);
            }
            else
            {
                instance.SetErrorDetected(true);
            }
        }

        public static void BaseService_ShowServerForm(this Instance instance, int port, int x, int y)
        {
            instance.SetErrorDetected(false);
            if (!instance.IsVoid)
            {
                // Three name/value pairs; port 5000 at x 100 and y 50 becomes port, 5000, x, 100,
                // y, 50.
                string commandString = CommandTransfer.CreateMessage(instance.Address, "BaseService_ShowServerForm", new string[] { "port", port.ToString(), "x", x.ToString(), "y", y.ToString() });
                string answer = instance.Transfer.SendMessageWait(commandString, out Boolean timeoutExceeded);
                ZPConverter.ConvertToString(answer, instance.Transfer, timeoutExceeded, out Boolean errorFlag);
                instance.SetErrorDetected(errorFlag);
            }
            else
            {
                instance.SetErrorDetected(true);
            }
        }

        public static void BaseService_ShowServerForms(this Instance instance, int[] ports, int x, int y, int shiftX, int shiftY)
        {
            instance.SetErrorDetected(false);
            if (!instance.IsVoid)
            {
                // The ports are packed into one semicolon-separated value alongside the start
                // position and the two shift amounts. For example, ports {5000, 5001} become
                // "5000;5001".
                string commandString = CommandTransfer.CreateMessage(instance.Address, "BaseService_ShowServerForms", new string[] { "ports", String.Join(";", ports), "x", x.ToString(), "y", y.ToString(), "shiftX", shiftX.ToString(), "shiftY", shiftY.ToString() });
                string answer = instance.Transfer.SendMessageWait(commandString, out Boolean timeoutExceeded);
                ZPConverter.ConvertToString(answer, instance.Transfer, timeoutExceeded, out Boolean errorFlag);
                instance.SetErrorDetected(errorFlag);
            }
            else
            {
                instance.SetErrorDetected(true);
            }
        }

        public static Boolean BaseService_TestConnection(this Instance instance)
        {
            instance.SetErrorDetected(false);
            if (!instance.IsVoid)
            {
                string commandString = CommandTransfer.CreateMessage(instance.Address, "BaseService_TestConnection", "", "");
                string answer = instance.Transfer.SendMessageWait(commandString, out Boolean timeoutExceeded);
                // Parsed as a boolean. The wrapper also requires the error flag to be clear before
                // it treats the connection as working.
                Boolean result = ZPConverter.ConvertToBoolean(answer, instance.Transfer, timeoutExceeded, out Boolean errorFlag);
                instance.SetErrorDetected(errorFlag);
                return result;
            }
            else
            {
                instance.SetErrorDetected(true);
            }
            return false;
        }

        public static void BaseServiceUIConfigurator_SetProxy(this Instance instance, string proxy)
        {
            instance.SetErrorDetected(false);
            if (!instance.IsVoid)
            {
                // ToString on a string returns the same text. A null proxy throws
                // NullReferenceException here, but only for a non-void instance, because the void
                // branch never reaches this line.
                string commandString = CommandTransfer.CreateMessage(instance.Address, "BaseServiceUIConfigurator_SetProxy", "proxy", proxy.ToString());
                string answer = instance.Transfer.SendMessageWait(commandString, out Boolean timeoutExceeded);
                ZPConverter.ConvertToString(answer, instance.Transfer, timeoutExceeded, out Boolean errorFlag);
                instance.SetErrorDetected(errorFlag);
            }
            else
            {
                instance.SetErrorDetected(true);
            }
        }
    }
}
