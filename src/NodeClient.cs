/*
 * Keeps a websocket to a configured push server open, speaking the Socket.IO/Engine.IO v3 text
 * framing and identifying itself by a license hash. When the server confirms the connection or
 * announces a new print job, it raises SocketTaskHandler with task "checkpj". The constructor
 * starts two timers: a 4-second watchdog that reconnects a dropped socket, and a 25-second timer
 * that sends a ping probe while the socket is alive. Both timers do nothing until StartClient
 * creates the socket. Socket errors go to the Logging instance, which also puts the application
 * into its error state.
 */
using FreshPrinter.Properties;
using System;
using System.Timers;
using WebSocketSharp;

namespace FreshPrinter
{
    public class NodeClient
    {
        WebSocket _ws;

        public class SocketTaskHandlerEventArgs : EventArgs
        {
            public string task { get; set; }
        }
        public event EventHandler<SocketTaskHandlerEventArgs> SocketTaskHandler;

        public NodeClient(Logging log, string HashKey)
        {
            _log = log;
            this.HashKey = HashKey;

            // Ticks run on a thread-pool thread, and Connect blocks that thread while it
            // reconnects.
            _watchDogTimer = new Timer();
            _watchDogTimer.Interval = 4000;
            _watchDogTimer.Elapsed += new ElapsedEventHandler(WatchDogTimerTick);
            _watchDogTimer.Enabled = true;

            _pingTimer = new Timer();
            _pingTimer.Interval = 25000;
            _pingTimer.Elapsed += new ElapsedEventHandler(PingTimerTick);
            _pingTimer.Enabled = true;
        }

        private void WatchDogTimerTick(Object sender, ElapsedEventArgs e)
        {
            // Runs only once a socket exists. StopClient disables this timer so a deliberately
            // closed socket is not reopened.
            if (_ws != null && !_ws.IsAlive)
            {
                _ws.Connect();
            }
        }

        Timer _watchDogTimer;
        Timer _pingTimer;

        private void PingTimerTick(Object sender, ElapsedEventArgs e)
        {
            if (_ws != null && _ws.IsAlive)
            {
                _ws.SendAsync("2probe", null);
            }
        }

        public string HashKey { get; set; }
        Logging _log { get; set; }

        #region Client

        public void StartClient()
        {
            // Closing and discarding an existing socket first means repeated calls never leave two
            // connections raising events.
            if (_ws != null)
            {
                _ws.Close();
                _ws = null;
            }
            if (_ws == null)
            {
                var APIUrl = Settings.Default.PushSocketUrl.Trim('/') + "/";
                var url = APIUrl + "socket.io/?lic_hash=" + HashKey + "&EIO=3&transport=websocket";

                _ws = new WebSocket(url);
                _ws.EnableRedirection = true;
                _ws.EmitOnPing = true;

                _ws.OnMessage += OnMessage;
                _ws.OnError += OnError;
                _ws.OnOpen += OnOpen;
                _ws.OnClose += OnClose;
            }
            // ConnectAsync returns immediately. Re-enabling the watchdog undoes StopClient.
            _ws.ConnectAsync();
            _watchDogTimer.Enabled = true;
        }

        public void StopClient()
        {
            if (_ws != null)
            {
                _watchDogTimer.Enabled = false;
                // The socket object is kept, so IsConnected turns false after the close and a
                // later StartClient replaces it.
                _ws.CloseAsync();
            }
        }

        public bool IsConnected()
        {
            return (_ws != null && _ws.IsAlive);
        }

        //---- Event Handling ----

        private void OnClose(object sender, CloseEventArgs e)
        {
        } /* OnClose */

        private void OnOpen(object sender, EventArgs e)
        {
        } /* OnOpen */

        private void OnError(object sender, WebSocketSharp.ErrorEventArgs e)
        {
            if (_log != null)
                _log.AddError("Push-Nachricht", e.Exception);
        } /* OnError */

        private void OnMessage(object sender, MessageEventArgs e)
        {
            var msg = e.Data;

            // Engine.IO open packet carrying handshake JSON; nothing to do.
            if (msg.StartsWith("0{\""))
            {
                return;
            }

            // "40" is the Socket.IO connect acknowledgement, which triggers a print-job check
            // right after each (re)connect.
            if (msg == "40")
            {
                OnSocketTask(new SocketTaskHandlerEventArgs { task = "checkpj" });
                return;
            }

            // The server's "system" event is answered with a "hashkey" event carrying the key.
            // There is no return, so the message is still tested below.
            if (msg.StartsWith("42[\"system\",\""))
            {
                _ws.Send("42[\"hashkey\",\"" + HashKey + "\"]");
            }

            // Lower-cased substring checks: all three must appear anywhere in the frame, as in
            // 42["print",{"msg":"New printjob available"}].
            if (msg.ToLower().Contains("\"print\"") && msg.ToLower().Contains("\"msg\"") && msg.ToLower().Contains("new printjob available"))
            {
                if (_log != null)
                    _log.Add(Logging.StateEnum.Info, "Push-Nachricht", "Druckjob vorhanden");
                OnSocketTask(new SocketTaskHandlerEventArgs { task = "checkpj" });
            }

        } /* OnMessage */

        /// <summary>
        /// Copying the delegate avoids a null call if the last handler unsubscribes after the
        /// check. Handlers run on the socket's thread, not the UI thread.
        /// </summary>
        protected virtual void OnSocketTask(SocketTaskHandlerEventArgs e)
        {
            var handler = SocketTaskHandler;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        #endregion
    }
}
