using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace SerialPort {
    /// <summary>
    /// Representa un puerto
    /// </summary>
    public abstract class Port {
        /// <summary>
        /// Builds the received frame from a copy of the buffer once a complete, valid frame has
        /// been seen.
        /// </summary>
        private readonly IFrameFactory _frameFactory;
        /// <summary>
        /// Pending replies keyed by the sent frame id; the read thread and callers share it, so
        /// every access holds its lock.
        /// </summary>
        private readonly Dictionary<long, Callback> _callbacks;
        private readonly List<byte> _bufferRecepcion;
        private volatile bool _hayPuertoAbierto;
        /// <summary>
        /// True once CheckFrameStart has accepted the header; until then each byte is only tested
        /// as a possible start.
        /// </summary>
        private volatile bool _hayTramaEmpezada;

        public string Address { get; protected set; }
        public string Name { get; set; }

        private Thread _threadLecturaBytes;

        protected Port( string address, string name, IFrameFactory frameFactory ) {
            Address = address;
            Name = name;
            _frameFactory = frameFactory;
            _callbacks = new Dictionary<long, Callback>();
            _bufferRecepcion = new List<byte>();
        }

        #region Open/Close port
        protected abstract void OpenPort();
        protected abstract void ClosePort();

        /// <summary>
        /// The read thread starts only after OpenPort succeeds; if OpenPort throws, the flag stays
        /// false and no thread is created. A port already open keeps its one read thread.
        /// </summary>
        public void Open() {
            OpenPort();
            if( !_hayPuertoAbierto ) {
                _hayPuertoAbierto = true;
                _threadLecturaBytes = new Thread( Read ) { Priority = ThreadPriority.Normal, IsBackground = true };
                _threadLecturaBytes.Start();
            }
        }
        /// <summary>
        /// The flag is cleared before Join so the read loop leaves after its current pass, which
        /// may take up to about 10 ms.
        /// </summary>
        public void Close() {
            ClosePort();
            _hayPuertoAbierto = false;
            if( _threadLecturaBytes != null ) {
                _threadLecturaBytes.Join();
            }
        }
        #endregion

        /// <summary>
        /// Elimina el callback asociado a este id.
        /// </summary>
        /// <param name="id"></param>
        public void CancelReception( long id ) {
            // Once removed, no reply, error, timeout or retry is reported for this id.
            lock( _callbacks ) {
                _callbacks.Remove( id );
            }
        }


        #region Check Frames / Callback
        /// <summary>
        /// Envía una trama. Si se esperan tramas de respuesta (expectedFrames distinto de 0), se registra un callback asociado al id de la trama,
        /// que se elimina al recibir el número de tramas esperadas (expectedFrames = -1 para escuchar hasta que expire).
        /// Cada trama válida recibida reinicia el tiempo de expiración. Al expirar sin reintentos pendientes se notifica el timeout;
        /// con reintentos pendientes se reenvía la trama.<br />
        /// En caso de querer eliminar el callback de recepción antes del tiempo de expiración, deberá llamar a <code>CancelReception</code>.
        /// </summary>
        /// <param name="sendframe">trama a enviar</param>
        /// <param name="callback">acción al recibir una trama válida</param>
        /// <param name="timeoutCallback">acción al expirar la espera</param>
        /// <param name="errorCallback">acción al recibir una trama no válida</param>
        /// <param name="expectedFrames">número de tramas esperadas</param>
        /// <param name="timeout">tiempo de expiración en milisegundos</param>
        /// <param name="retryCount">número de reintentos</param>
        public void Send( SendFrame sendframe, FrameReceivedCallback callback = null, FrameTimeoutCallback timeoutCallback = null, FrameErrorCallback errorCallback = null, int expectedFrames = -1, int timeout = 5000, int retryCount = 0 ) {
            // With expectedFrames set to 0 nothing is registered, and the callbacks may be null.
            if( expectedFrames != 0 && ( callback == null || timeoutCallback == null || errorCallback == null ) ) {
                throw new Exception( "Callback cannot be null if frames are expected" );
            }

            if( expectedFrames != 0 ) {
                lock( _callbacks ) {
                    // A second send with an id that is still pending keeps the first callback and
                    // its counters, but the frame is still sent.
                    if( !_callbacks.ContainsKey( sendframe.Id ) ) {
                        _callbacks.Add( sendframe.Id, new Callback( sendframe, callback, timeoutCallback, errorCallback, expectedFrames, timeout, retryCount ) );
                    }
                }
            }
            // Set before sending so that the frame records the port it left from.
            sendframe.OriginPort = this;
            SendData( sendframe );
        }

        /// <summary>
        /// Procesa los resultados obtenidos del buffer de recepción
        /// </summary>
        private void Read() {
            // Each pass reads the available bytes, parses them one by one, checks expirations and
            // then sleeps.
            while( _hayPuertoAbierto ) {
                try {
                    var bytesRecibidos = ReadFromPort();
                    if( bytesRecibidos != null && bytesRecibidos.Length > 0 ) {
                        lock( _bufferRecepcion ) {
                            //Leo los bytes recibidos en el buffer de recepcion
                            foreach( var b in bytesRecibidos ) {
                                // Each byte is appended before the checks, so the checks always
                                // see the whole partial frame, including this byte.
                                _bufferRecepcion.Add( b );

                                //Si aún no ha empezado una trama, buscamos su inicio
                                if( !_hayTramaEmpezada ) {
                                    //Compruebo que el inicio de la trama es correcto, en caso de comprobar tramas
                                    if( !ValidByteFrameStart( _bufferRecepcion ) ) {
                                        //El inicio de trama no es correcto limpio el buffer y pasamos al siguiente byte
                                        _bufferRecepcion.Clear();
                                        // A rejected start clears the buffer, so the next byte is
                                        // tested as a new frame start.
                                        continue;
                                    }
                                    //El byte era una trama valida, comprobamos si es el inicio real de la trama
                                    if( CheckFrameStart( _bufferRecepcion ) ) {
                                        // Until the start is confirmed, the bytes are kept and
                                        // each new byte is tested again as part of the start.
                                        _hayTramaEmpezada = true;
                                    }

                                    //Si ya empezo la trama, pasamos a comprobar su buffer.
                                } else {

                                    //Los valores son incorrectos, reseteamos la trama
                                    if( !ProcessBuffer( _bufferRecepcion ) ) {
                                        //El buffer no es correcto, reiniciamos
                                        _bufferRecepcion.Clear();
                                        // The bytes discarded here are not tested again, so a
                                        // frame that starts inside them is lost.
                                        _hayTramaEmpezada = false;
                                        //Si quedan bytes que comprobar, comenzamos comprobando la cabecera
                                        continue;

                                        //Miramos a ver si es el final de una trama
                                    } else if( HasFrameEnded( _bufferRecepcion ) ) {
                                        //Comprobamos si el buffer es correcto
                                        if( IsFrameValid( _bufferRecepcion ) ) {
                                            // A factory or callback failure drops only this frame;
                                            // the buffer is still cleared below.
                                            try {
                                                // A copy is passed because the buffer is cleared and
                                                // reused right after.
                                                var frame = _frameFactory.CreateFrame( new List<byte>( _bufferRecepcion ), this );
                                                var id = frame.Id;

                                                // Replies whose id has no callback are discarded
                                                // without notice.
                                                lock( _callbacks ) {
                                                    if( _callbacks.ContainsKey( id ) ) {
                                                        if( frame.IsValid ) {
                                                            // The counter is raised before the check below, so
                                                            // with expectedFrames 3 the callback leaves on the
                                                            // third valid reply. With -1 the count never
                                                            // matches, and only the timeout removes it.
                                                            _callbacks[id].ReceivedFrames++;
                                                            _callbacks[id].NotifyReceivedData( frame );
                                                            // Each valid reply restarts the timeout window.
                                                            _callbacks[id].LastTime = DateTime.Now.Ticks;

                                                            // If the count never matches, the callback stays
                                                            // until its timeout expires.
                                                            if( _callbacks[id].ReceivedFrames == _callbacks[id].ExpectedFrames ) {
                                                                _callbacks.Remove( id );
                                                            }
                                                        } else {
                                                            // An invalid reply triggers a resend only if no
                                                            // valid reply has arrived yet and retries remain;
                                                            // otherwise it ends the wait with an error.
                                                            if( _callbacks[id].ReceivedFrames == 0 && _callbacks[id].RetryCount > 0 ) {
                                                                _callbacks[id].LastTime = DateTime.Now.Ticks;
                                                                _callbacks[id].RetryCount--;
                                                                SendData( _callbacks[id].SentFrame );
                                                            } else {
                                                                _callbacks[id].NotifyError( frame );
                                                                _callbacks.Remove( id );
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                            catch( Exception ) {
                                                //Error al construir o notificar la trama, se ignora y se continua limpiando el buffer 
                                            }
                                        }
                                        // Runs whether or not the frame was valid, so the next
                                        // byte always starts a new frame.
                                        _bufferRecepcion.Clear();
                                        _hayTramaEmpezada = false;
                                    }
                                }
                            }
                        }
                    }
                }
                catch( Exception ) {
                    //Exception Controlada en la lectura
                }

                // Expirations are checked on every pass, even when no bytes arrive, so timeouts
                // fire at about the pace of the 10 ms sleep.
                var now = DateTime.Now.Ticks;
                lock( _callbacks ) {
                    // Copied to an array so that entries can be removed while the loop runs.
                    // Example: a timeout of 5000 ms is 50,000,000 ticks after LastTime.
                    foreach( var kvp in _callbacks
                                .Where( kvp => kvp.Value.LastTime < now - kvp.Value.CallbackLifetime * TimeSpan.TicksPerMillisecond ).ToArray() ) {
                        // A retry resends the frame and resets LastTime, so each attempt gets its
                        // own full timeout.
                        if( kvp.Value.RetryCount > 0 ) {
                            kvp.Value.LastTime = DateTime.Now.Ticks;
                            kvp.Value.RetryCount--;
                            SendData( kvp.Value.SentFrame );
                        } else {
                            // Only when no retries remain is the timeout reported and the callback
                            // removed.
                            kvp.Value.NotifyTimeout();
                            _callbacks.Remove( kvp.Key );
                        }
                    }
                }

                // Keeps the loop from spinning when no bytes arrive.
                Thread.Sleep( 10 );
            }
        }
        #endregion

        #region Functions to replace
        /// <summary>
        /// Called with the buffer before any start is confirmed; returning false clears the buffer.
        /// </summary>
        protected abstract bool ValidByteFrameStart( List<byte> alreadyReceived );
        protected abstract bool CheckFrameStart( List<byte> alreadyReceived );
        protected abstract bool HasFrameEnded( List<byte> alreadyReceived );
        /// <summary>
        /// Called on every byte after the start; returning false drops the partial frame.
        /// </summary>
        protected abstract bool ProcessBuffer( List<byte> alreadyReceived );
        /// <summary>
        /// Checked only after HasFrameEnded returns true; a frame that fails is dropped with no
        /// error callback.
        /// </summary>
        protected abstract bool IsFrameValid( List<byte> alreadyReceived );
        #endregion



        /// <summary>
        /// Must return null or an empty array when no bytes are waiting, rather than blocking, or
        /// Close may wait on Join.
        /// </summary>
        protected abstract byte[] ReadFromPort();
        /// <summary>
        /// Used from Send and from the read thread for retries, so it can run on either thread.
        /// </summary>
        protected abstract void SendData( SendFrame data );

    }
}
