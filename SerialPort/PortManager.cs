/*
 * Keeps one shared list of Port instances and finds them by Address or Name, returning the first
 * match in the order ports were added. The generic lookups use the non-generic ones and cast the
 * result, and the indexer tries the address before the name.
 */
using System.Collections.Generic;
using System.Linq;

namespace SerialPort {
    /// <summary>
    /// Gestor de puertos
    /// </summary>
    public class PortManager {
        private static readonly PortManager _instance = new PortManager();
        private readonly List<Port> _ports;

        public static PortManager Instance {
            get {
                return _instance;
            }
        }

        private PortManager() {
            _ports = new List<Port>();
        }

        public void AddPort( Port port ) {
            _ports.Add( port );
        }

        public void RemovePort( Port port ) {
            // If this exact instance is not listed, the first port with the same Address is
            // removed instead; when neither matches, Remove receives null and nothing changes.
            _ports.Remove( _ports.Contains( port ) ? port : _ports.FirstOrDefault( p => p.Address.Equals( port.Address ) ) );
        }

        public Port GetPortByAddress( string address ) {
            return _ports.FirstOrDefault( port => port.Address.Equals( address ) );
        }

        public T GetPortByAddress<T>( string address ) where T : Port {
            // A port that exists but has another type gives null, the same as a missing one.
            return GetPortByAddress( address ) as T;
        }

        public Port GetPortByName( string name ) {
            return _ports.FirstOrDefault( port => port.Name.Equals( name ) );
        }

        public T GetPortByName<T>( string name ) where T : Port {
            return GetPortByName( name ) as T;
        }

        public Port this[string nameOrAddress] {
            get {
                // Address wins: if one port's address equals another port's name, the indexer
                // returns the first.
                return GetPortByAddress( nameOrAddress ) ?? GetPortByName( nameOrAddress );
            }
        }

        public void CloseAll() {
            foreach( var port in _ports ) {
                // Each Close waits for that port's read thread to end before the next port starts
                // closing; an exception from one port stops the rest.
                port.Close();
            }
        }
    }
}
