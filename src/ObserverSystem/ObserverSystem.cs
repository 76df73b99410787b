/*
 * Provides a static publish/subscribe hub: listeners register for a message EType, and Broadcast
 * calls OnEvent on each listener registered for the message's type. Each broadcast copies the
 * current listener list into a pooled BroadcastingInfo slot and walks that copy through an index
 * stored in the slot. This lets listeners register or unregister while being called: RegListner
 * appends to, and RemoveListner shifts, every in-progress copy of the same type. A listener that
 * broadcasts from inside OnEvent takes another slot, and the pool grows when every slot is busy.
 * Every public method calls Init lazily, so no explicit setup call is needed.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using ObserverSystem.Msg;

namespace ObserverSystem
{
    public class Handler
    {
        /// <summary>
        /// Persistent registry from message type to listeners. Broadcast copies from it, whereas
        /// the BroadcastingInfo arrays are per-dispatch copies.
        /// </summary>
        static private MultiDictionary<EType, Listener> _listeners= new MultiDictionary<EType, Listener>();
        /// <summary>
        /// Pool of dispatch slots: five after Init, and five more each time Broadcast finds none
        /// free. Slots are reused and never removed.
        /// </summary>
        static private BroadcastingInfo[] _broadcastingInfos = null;
        static private bool _isInit           = false;
 
        /// <summary>
        /// One slot per broadcast in progress; _type None marks it free, _listenerIndex is the
        /// position of the listener now being called and _listenerCount the count of valid entries in
        /// _listeners.
        /// </summary>
        class BroadcastingInfo
        {
            public EType _type;
            public int _listenerIndex;
            public int _listenerCount;
            /// <summary>
            /// Starts at 100 entries and is reallocated by RegListner or Broadcast when a copy
            /// would not fit. Entries past _listenerCount are leftovers.
            /// </summary>
            public Listener[] _listeners = new Listener[100];
        }
        
        /// <summary>
        /// Allocates the slot pool only on the first call, so calling Init again keeps the existing
        /// slots and their state.
        /// </summary>
        static public void Init()
        {
            if ( null == _broadcastingInfos )
            {
                _broadcastingInfos = new BroadcastingInfo[5];
                for (int i=0; i<_broadcastingInfos.Length; i++)
                {
                    _broadcastingInfos[i] = new BroadcastingInfo();
                }
            }
            
            _isInit = true;
        }
        
        /// <summary>
        /// Empties the registry and marks every slot free. The slots' arrays are not reset, because
        /// Broadcast overwrites them on reuse.
        /// </summary>
        static public void ClearListener()
        {
            if ( !_isInit ) { Init(); }
            
            _listeners.Clear();
            
            for ( int i=0; i<_broadcastingInfos.Length; i++ )
            {
                _broadcastingInfos[i]._type = EType.None;
            }
        }
        
        static public void RegListner( Listener listener, EType type )
        {
            if ( !_isInit ) { Init(); }

            // A listener already registered for this type is ignored, so registering twice still
            // gives a single call per broadcast.
            if ( _listeners[ type ].Contains( listener ) )
            {
                return;
            }
            else
            {
                _listeners.Add( type, listener );
            }
                
            // Any broadcast of this type now under way gets the new listener appended to its copy,
            // so the listener is called later in that same pass.
            for ( int i=0; i<_broadcastingInfos.Length; i++ )
            {
                if ( _broadcastingInfos[i]._type == type )
                {
                    // Grows before the array is full. At count 99 with length 100, 100 >= 100
                    // holds, so a 104-entry array is made and the old 100 entries are copied
                    // across.
                    if ( (_broadcastingInfos[i]._listenerCount+1) >= _broadcastingInfos[i]._listeners.Length )
                    {
                        List<Listener> list = new List<Listener>( _broadcastingInfos[i]._listeners );
                  
                        _broadcastingInfos[i]._listeners = new Listener[ _broadcastingInfos[i]._listenerCount + 5 ];
                        for ( int j=0; j<list.Count; j++ )
                        {
                            _broadcastingInfos[i]._listeners[j] = list[j];
                        }
                    }

                    _broadcastingInfos[i]._listeners[_broadcastingInfos[i]._listenerCount] = listener;
                    _broadcastingInfos[i]._listenerCount++;
                }
            }
        }
        
        /// <summary>
        /// Walks every EType from OnReceivedIntentData up to MAX, so new message types must
        /// be declared between those two.
        /// </summary>
        static public void RemoveListner( Listener listener )
        {
            if ( !_isInit ) { Init(); }

            for ( EType type = EType.OnReceivedIntentData; type < EType.MAX; ++type )
            {
                if ( !_listeners.ContainsKey( type ) ) {  continue; }

                RemoveListner( _listeners[type], listener, type );
            }
        }
        static public void RemoveListner( Listener listener, EType type )
        {
            if ( !_isInit ) { Init(); }
            
            if ( !_listeners.ContainsKey( type ) ) { return; }

            RemoveListner( _listeners[type], listener, type );
        }
        
        /// <summary>
        /// Removes the listener from the registry list, then from each in-progress copy of the same
        /// type by shifting the later entries left one place.
        /// </summary>
        static private void RemoveListner( List< Listener > listeners, Listener listener, EType type )
        {
            if ( !_isInit ) { Init(); }

            listeners.Remove( listener );
                        
            for ( int i=0; i<_broadcastingInfos.Length; i++ )
            {
                if ( type == _broadcastingInfos[i]._type )
                {
                    for ( int j=0; j< _broadcastingInfos[i]._listenerCount; j++ )
                    {
                        if ( _broadcastingInfos[i]._listeners[j] == listener )
                        {
                            _broadcastingInfos[i]._listenerCount--;
                            
                            for ( int k = j; k < _broadcastingInfos[i]._listenerCount; k++ )
                            {
                                _broadcastingInfos[i]._listeners[k] = _broadcastingInfos[i]._listeners[ k+1 ];
                            }
                            
                            // Keeps the dispatch loop in step after the shift. Trace: copy [A,B,C]
                            // with index 1 while B runs. If B removes itself (j 1), the copy
                            // becomes [A,C] and the index drops to 0; Broadcast then adds 1 and
                            // calls C next. If C is removed instead (j 2), the index stays 1 and
                            // the loop ends after B.
                            if ( _broadcastingInfos[i]._listenerIndex >= j )
                            {
                                _broadcastingInfos[i]._listenerIndex--;
                            }
                            
                            break;
                        }
                    }
                }
            }
         }
        static public void Broadcast( Msg.Base msg )
        {
            if ( !_isInit ) { Init(); }

            List< Listener > listeners = _listeners[msg._type];
            
            int nBroadcastingInfoIndex = int.MaxValue;
            for ( int i=0; i<_broadcastingInfos.Length; i++ )
            {
                if ( EType.None == _broadcastingInfos[i]._type )
                {
                    nBroadcastingInfoIndex = i;
                    break;
                }
            }
            
            // When every slot is busy with nested broadcasts, the pool grows by five and this
            // broadcast takes the first new slot, whose index equals the old length. Existing
            // slots keep their objects, so outer broadcasts continue undisturbed.
            if ( int.MaxValue == nBroadcastingInfoIndex )
            {
                nBroadcastingInfoIndex = _broadcastingInfos.Length;
                
                List< BroadcastingInfo > list = new List< BroadcastingInfo >( _broadcastingInfos );
                    
                _broadcastingInfos = new BroadcastingInfo[ _broadcastingInfos.Length + 5 ];
                for ( int i=0; i<list.Count; i++ )
                {
                    _broadcastingInfos[i] = list[i];
                }
                
                for ( int i=list.Count; i<_broadcastingInfos.Length; ++ i )
                {
                    _broadcastingInfos[i] = new BroadcastingInfo();
                }
            }
            
            _broadcastingInfos[ nBroadcastingInfoIndex ]._type           = msg._type;
            _broadcastingInfos[ nBroadcastingInfoIndex ]._listenerCount    = listeners.Count;
            
            // Reallocates, to twice the needed size, only when the copy does not fit: 150
            // listeners with a 100-entry array give a 300-entry array.
            if ( _broadcastingInfos[ nBroadcastingInfoIndex ]._listeners.Length < _broadcastingInfos[nBroadcastingInfoIndex]._listenerCount ) 
            {
                _broadcastingInfos[ nBroadcastingInfoIndex ]._listeners = new Listener[_broadcastingInfos[nBroadcastingInfoIndex]._listenerCount*2];
            }
            
            for ( int i=0; i<_broadcastingInfos[ nBroadcastingInfoIndex ]._listenerCount; i++ )
            {
                _broadcastingInfos[ nBroadcastingInfoIndex ]._listeners[i] = listeners[i];
            }

            
            // The index lives in the slot rather than in a local so that RegListner and
            // RemoveListner can adjust it while OnEvent runs. _listenerCount is re-read on every
            // iteration for the same reason.
            _broadcastingInfos[nBroadcastingInfoIndex]._listenerIndex = 0;
            while ( _broadcastingInfos[nBroadcastingInfoIndex]._listenerIndex < _broadcastingInfos[nBroadcastingInfoIndex]._listenerCount )
            {
                if ( null == _broadcastingInfos[nBroadcastingInfoIndex]._listeners[_broadcastingInfos[nBroadcastingInfoIndex]._listenerIndex] )
                {
                    _broadcastingInfos[nBroadcastingInfoIndex]._listenerIndex += 1;
                    continue;
                }
              
               try
               {
                    _broadcastingInfos[nBroadcastingInfoIndex]._listeners[_broadcastingInfos[nBroadcastingInfoIndex]._listenerIndex].OnEvent( msg );
                    _broadcastingInfos[nBroadcastingInfoIndex]._listenerIndex += 1;
               }
               catch(Exception e)
               {
                   // An exception from one listener is logged with Debug.LogException, and
                   // dispatch moves on to the next listener.
                   _broadcastingInfos[nBroadcastingInfoIndex]._listenerIndex += 1;
                   Debug.LogException( e );
               }
            }
            
            // Frees the slot for reuse once every listener in the copy has been tried, including
            // after listeners that threw.
            _broadcastingInfos[ nBroadcastingInfoIndex ]._type   = EType.None;
        }
    }
}

namespace ObserverSystem.Msg
{
    public class OnReceivedIntentData : Base
    {
        public CustomIntentData _data;
        public SceneState _scene_state;
        /// <summary>
        /// state defaults to SceneState.None, so callers may pass only the data.
        /// </summary>
        public OnReceivedIntentData( CustomIntentData data, SceneState state = SceneState.None ) : base( EType.OnReceivedIntentData )
        {
            _data = data;
            _scene_state = state;
        }
    }

    public class OnCommandMessage : Base
    {
        public string _command;
        public OnCommandMessage( string command ) : base( EType.OnCommandMessage )
        {
            _command = command;
        }
    }
    public class OnBallSetup : Base
    {
        public string _player_id;
        public string _player_name;
        public Transform _ball;
        public Vector3 _first_pos;
        public Vector2 _tm_std;
        public Vector2 _terrain_size;
        /// <summary>
        /// The optional vectors default to zero, so receivers get zeros for any that the caller
        /// omits.
        /// </summary>
        public OnBallSetup( string player_id, string player_name, Transform ball, Vector3 first_pos = new Vector3(), Vector2 tm_std = new Vector2(), Vector2 terrain_size = new Vector2() ) : base( EType.OnBallSetup )
        {
            _player_id = player_id;
            _player_name = player_name;
            _ball = ball;
            _first_pos = first_pos;
            _tm_std = tm_std;
            _terrain_size = terrain_size;
        }
    }
    public class OnLoadHole : Base
    {
        public int _course;
        public int _hole;
        public int _round;
        public int _player;
        public int _shot;

        public OnLoadHole( int course, int hole, int round, int player, int shot ) : base( EType.OnLoadHole )
        { _course = course; _hole = hole; _round = round; _player = player; _shot = shot; }

    }
}
