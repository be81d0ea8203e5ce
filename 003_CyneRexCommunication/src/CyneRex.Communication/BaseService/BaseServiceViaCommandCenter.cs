/*
 * Exposes the base-service and UI-configurator operations of a remote command-center instance as
 * ordinary method calls. Each method forwards to the matching extension on the wrapped Instance,
 * which sends one command and records on the instance whether it failed. CheckErrorDetected then
 * runs with that command's name, right after the call, while the flag still describes that call
 * alone. The Instance is created in the constructor and released through Dispose.
 */
using System;
using CyneRex.CommandCenter;
using System.Drawing;
using System.Collections.Generic;
using CyneRex.CommunicationInterfaces;

namespace CyneRex.Communication.BaseService
{
    public class BaseServiceViaCommandCenter : IBaseService, IBaseServiceUIConfigurator, IDisposable
    {

        #region Поля
        /// <summary>
        /// Single connection to the remote instance that every operation goes through. Its error
        /// flag only describes the latest call, because each extension clears it first.
        /// </summary>
        private Instance _instance;
        /// <summary>
        /// Set on the first Dispose so that later calls do not dispose the Instance again.
        /// </summary>
        private bool _disposedValue = false;
        #endregion

        #region Constructors
        /// <summary>
        /// The starting port and connection type are passed unchanged to the Instance, which this
        /// object owns from here on and disposes.
        /// </summary>
        public BaseServiceViaCommandCenter(int startInstancePort, ConnectionType connectionType)
        {
            _instance = new Instance(startInstancePort, connectionType);
        }
        #endregion

        #region Implementation of IBaseService
        public void ActivateForm(int port)
        {
            _instance.BaseService_ActivateForm(port);
            CheckErrorDetected("BaseService_ActivateForm");
        }

        public void CloseForm(int port)
        {
            _instance.BaseService_CloseForm(port);
            CheckErrorDetected("BaseService_CloseForm");
        }

        /// <summary>
        /// A void instance or an unreadable reply also yields false, so only the error flag tells a
        /// real negative answer apart from a failure.
        /// </summary>
        public bool Contains(int port)
        {
            bool result = _instance.BaseService_Contains(port);
            CheckErrorDetected("BaseService_Contains");
            return result;
        }

        public int Count()
        {
            int result = _instance.BaseService_Count();
            CheckErrorDetected("BaseService_Count");
            return result;
        }

        public void CreateForm(int port, Point location, Size size)
        {
            _instance.BaseService_CreateForm(port, location, size);
            CheckErrorDetected("BaseService_CreateForm");
        }

        /// <summary>
        /// The handle travels as an int, and it comes back as IntPtr.Zero when the instance is
        /// void.
        /// </summary>
        public IntPtr GetHandle(int port)
        {
            IntPtr result = _instance.BaseService_GetHandle(port);
            CheckErrorDetected("BaseService_GetHandle");
            return result;
        }

        /// <summary>
        /// instanceSize is always assigned. A void instance, or a reply with no line break, gives
        /// Size.Empty and a null array.
        /// </summary>
        public byte[] GetInstanceSnapshot(int port, out Size instanceSize)
        {
            byte[] result = _instance.BaseService_GetInstanceSnapshot(port, out instanceSize);
            CheckErrorDetected("BaseService_GetInstanceSnapshot");
            return result;
        }

        public IntPtr GetServerFormHandle(int port)
        {
            IntPtr result = _instance.BaseService_GetServerFormHandle(port);
            CheckErrorDetected("BaseService_GetServerFormHandle");
            return result;
        }

        public Point GetServerFormLocation(int port)
        {
            Point result = _instance.BaseService_GetServerFormLocation(port);
            CheckErrorDetected("BaseService_GetServerFormLocation");
            return result;
        }

        public void HideServerForm(int port)
        {
            _instance.BaseService_HideServerForm(port);
            CheckErrorDetected("BaseService_HideServerForm");
        }

        public void HideServerForms()
        {
            _instance.BaseService_HideServerForms();
            CheckErrorDetected("BaseService_HideServerForms");
        }

        public void ProcessStarted(IEnumerable<int> ids)
        {
            _instance.BaseService_ProcessStarted(ids);
            CheckErrorDetected("BaseService_ProcessStarted");
        }

        public void ProcessStopped(int pid)
        {
            _instance.BaseService_ProcessStopped(pid);
            CheckErrorDetected("BaseService_ProcessStopped");
        }

        public void ShowServerForm(int port, int x, int y)
        {
            _instance.BaseService_ShowServerForm(port, x, y);
            CheckErrorDetected("BaseService_ShowServerForm");
        }

        public void ShowServerForms(int[] ports, int x, int y, int shiftX, int shiftY)
        {
            _instance.BaseService_ShowServerForms(ports, x, y, shiftX, shiftY);
            CheckErrorDetected("BaseService_ShowServerForms");
        }

        /// <summary>
        /// Unlike the other members, this does not call CheckErrorDetected. It folds the error flag
        /// into the result, so true means the remote side answered true and nothing failed along
        /// the way.
        /// </summary>
        public bool TestConnection()
        {
            return _instance.BaseService_TestConnection() && !_instance.ErrorDetected;
        }
        #endregion

        #region Implementation of IBaseServiceUIConfigurator
        public void SetProxy(string proxy)
        {
            _instance.BaseServiceUIConfigurator_SetProxy(proxy);
            CheckErrorDetected("BaseServiceUIConfigurator_SetProxy");
        }
        #endregion

        protected void CheckErrorDetected(string param)
        {
        }

        #region IDisposable Support
        /// <summary>
        /// The disposing argument is not consulted, so both paths dispose the Instance. The flag is
        /// set before that call, so a Dispose that throws is not attempted again.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                _disposedValue = true;

                _instance?.Dispose();
            }
        }

        /// <summary>
        /// Standard dispose entry point. Suppressing finalization covers derived classes that
        /// declare a finalizer.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
