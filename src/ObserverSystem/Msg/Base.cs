/*
 * Carries an EType value, passed to the constructor and kept in a public field.
 */
using UnityEngine;

namespace ObserverSystem.Msg
{
    public class Base
    {
        public EType _type;
        public Base(EType type)
        {
            _type = type;
        }
    }

}
