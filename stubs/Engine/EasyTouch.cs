// Stand-in for the EasyTouch input package (HedgehogTeam.EasyTouch): the host's touches, drags and releases sent to the touched object.
using System;
using System.Reflection;
using System.Runtime.ExceptionServices;
using UnityEngine;

namespace HedgehogTeam.EasyTouch
{
    public class Gesture
    {
        /// <summary>
        /// Nothing in this stub ever sets fingerIndex, so it is always 0, while EasyTouch fills in
        /// the index of the finger that made the gesture.
        /// </summary>
        public int fingerIndex;
        public Vector2 position;

        /// <summary>
        /// This stub takes position to be a world point already and only adds z to the main
        /// camera's z, while EasyTouch passes the screen position and z through
        /// Camera.main.ScreenToWorldPoint.
        /// </summary>
        public Vector3 GetTouchToWorldPoint(float z)
        {
            Camera camera = Camera.main;
            return new Vector3(position.x, position.y, (camera != null ? camera.transform.position.z : 0) + z);
        }
    }

    public static class EasyTouch
    {
        public delegate void SimpleTapHandler(Gesture gesture);

        public static event SimpleTapHandler On_SimpleTap;

        private static bool _enabled = true;
        private static bool _touching, _dragged;
        private static Vector2 _start;
        private static GameObject _picked;

        public static void SetEnabled(bool enable)
        {
            _enabled = enable;
        }

        public static void HostTouchStart(Vector2 worldPoint)
        {
            _touching = _enabled;
            if (!_enabled)
            {
                return;
            }
            _dragged = false;
            _start = worldPoint;
            Collider2D[] hits = Physics2D.OverlapPointAll(worldPoint);
            _picked = hits.Length > 0 ? hits[0].gameObject : null;
            Send("OnTouchStart", worldPoint);
        }

        public static void HostDrag(Vector2 worldPoint)
        {
            if (!_enabled || !_touching)
            {
                return;
            }
            _dragged = true;
            Send("OnDrag", worldPoint);
        }

        public static void HostTouchEnd(Vector2 worldPoint)
        {
            bool touching = _touching;
            _touching = false;
            if (!_enabled || !touching)
            {
                return;
            }
            if (_dragged)
            {
                Send("OnDragEnd", worldPoint);
            }
            Send("OnTouchUp", worldPoint);
            if (!_dragged && worldPoint == _start && On_SimpleTap != null)
            {
                On_SimpleTap(new Gesture { position = worldPoint });
            }
        }

        // Like SendMessage: every component of the touched object that has the method gets it.
        private static void Send(string message, Vector2 worldPoint)
        {
            if (_picked == null)
            {
                return;
            }
            Gesture gesture = new Gesture { position = worldPoint };
            foreach (Component component in _picked.GetComponents<Component>())
            {
                for (Type type = component.GetType(); type != null; type = type.BaseType)
                {
                    MethodInfo method = type.GetMethod(message, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly,
                        null, new[] { typeof(Gesture) }, null);
                    if (method != null)
                    {
                        try
                        {
                            method.Invoke(component, new object[] { gesture });
                        }
                        catch (TargetInvocationException e)
                        {
                            ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                        }
                        break;
                    }
                }
            }
        }
    }
}
