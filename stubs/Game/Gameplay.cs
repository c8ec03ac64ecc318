// Stand-in for the host game's gameplay pieces (Sons.Gameplay): Kelvin's orders (Robby), the golf cart and the
// Knight V with their tuning definitions.
using System.Collections.Generic;
using Il2CppInterop.Runtime.InteropTypes;
using Sons.Ai.Vail;
using UnityEngine;

namespace Sons.Gameplay
{
    // Kelvin's order brain (on Kelvin's object): the orders he knows and the one he is doing.
    public class Robby : MonoBehaviour
    {
        public enum OrderType
        {
            Follow,
            Rest,
            Stay,
            Get,
            Build,
            ClearArea,
            Maintain,
        }

        public class RobbyOrder : Il2CppObjectBase
        {
            public string _itemName;
            public bool _enabled = true;
        }

        public class RobbyGetOrder : RobbyOrder
        {
            public string _itemType;
        }

        public class RobbyOrderData
        {
            public Il2CppSystem.Collections.Generic.List<RobbyOrder> _stayOrders = new();
            public Il2CppSystem.Collections.Generic.List<RobbyGetOrder> _getItemOrders = new();
            public Il2CppSystem.Collections.Generic.List<RobbyOrder> _buildItemOrders = new();
            public Il2CppSystem.Collections.Generic.List<RobbyOrder> _clearAreaOrders = new();
            public Il2CppSystem.Collections.Generic.List<RobbyOrder> _maintainOrders = new();
        }

        public class ActiveOrder
        {
            public OrderType _type;
            public RobbyOrder _order;
            public int _subIndex;
            public int _dropMode;
        }

        public VailActor _actor;
        public RobbyOrderData _orderData;
        public ActiveOrder _activeOrder;
        public Transform _followTransform;
        public bool _waitingForOrders = true;

        // Localised order texts; keys without an entry come back unchanged.
        private static readonly Dictionary<string, string> Texts = new()
        {
            ["ROBBY_ORDER_STAY_HERE"] = "Stay here",
            ["ROBBY_ORDER_GET_LOGS"] = "Get logs",
            ["ROBBY_ORDER_GET_STICKS"] = "Get sticks",
            ["ROBBY_ORDER_GET_FISH"] = "Get fish",
            ["ROBBY_ORDER_FINISH_STRUCTURE"] = "Finish structure",
            ["ROBBY_ORDER_CLEAR_SHRUBS"] = "Clear shrubs",
        };

        public static string Localized(string key) => key != null && Texts.TryGetValue(key, out var s) ? s : key;

        // Follow follows `target`; Rest stops; the listed orders start entry `sub` of their list (ignored when
        // out of range or switched off). `drop` is where fetched items go (Get orders only).
        public void ServerGiveOrders(OrderType type, int sub, int drop, Transform target)
        {
            if (type == OrderType.Follow)
            {
                _activeOrder = null; _followTransform = target; _waitingForOrders = false;
                return;
            }
            if (type == OrderType.Rest)
            {
                _activeOrder = null; _followTransform = null; _waitingForOrders = false;
                return;
            }
            RobbyOrder o = null;
            var d = _orderData;
            if (d != null)
            {
                switch (type)
                {
                    case OrderType.Stay: o = At(d._stayOrders, sub); break;
                    case OrderType.Get: o = d._getItemOrders != null && sub >= 0 && sub < d._getItemOrders.Count ? d._getItemOrders[sub] : null; break;
                    case OrderType.Build: o = At(d._buildItemOrders, sub); break;
                    case OrderType.ClearArea: o = At(d._clearAreaOrders, sub); break;
                    case OrderType.Maintain: o = At(d._maintainOrders, sub); break;
                }
            }
            if (o == null || !o._enabled) return;
            _activeOrder = new ActiveOrder { _type = type, _order = o, _subIndex = sub, _dropMode = type == OrderType.Get ? drop : 0 };
            _followTransform = null;
            _waitingForOrders = false;
        }

        private static RobbyOrder At(Il2CppSystem.Collections.Generic.List<RobbyOrder> list, int i) =>
            list != null && i >= 0 && i < list.Count ? list[i] : null;

        // The orders every Kelvin of the stand-in world knows (one fetch order is switched off).
        internal static RobbyOrderData DefaultOrders()
        {
            var d = new RobbyOrderData();
            d._stayOrders.Add(new RobbyOrder { _itemName = "ROBBY_ORDER_STAY_HERE" });
            d._stayOrders.Add(new RobbyOrder { _itemName = "ROBBY_ORDER_STAY_AT_CAMP" });
            d._getItemOrders.Add(new RobbyGetOrder { _itemName = "ROBBY_ORDER_GET_LOGS", _itemType = "Logs" });
            d._getItemOrders.Add(new RobbyGetOrder { _itemName = "ROBBY_ORDER_GET_STICKS", _itemType = "Sticks" });
            d._getItemOrders.Add(new RobbyGetOrder { _itemName = "ROBBY_ORDER_GET_ROCKS", _itemType = "Rocks", _enabled = false });
            d._getItemOrders.Add(new RobbyGetOrder { _itemName = "ROBBY_ORDER_GET_FISH", _itemType = "Fish" });
            d._buildItemOrders.Add(new RobbyOrder { _itemName = "ROBBY_ORDER_FINISH_STRUCTURE" });
            d._buildItemOrders.Add(new RobbyOrder { _itemName = "ROBBY_ORDER_BUILD_FIRE" });
            d._clearAreaOrders.Add(new RobbyOrder { _itemName = "ROBBY_ORDER_CLEAR_SHRUBS" });
            d._maintainOrders.Add(new RobbyOrder { _itemName = "ROBBY_ORDER_REPAIR_BASE" });
            return d;
        }

        // What he is doing, for the state print.
        internal string Describe()
        {
            if (_activeOrder != null)
                return $"order {_activeOrder._type} '{Localized(_activeOrder._order?._itemName) ?? "?"}'";
            if (_followTransform != null) return "following " + _followTransform.name;
            return _waitingForOrders ? "waiting for orders" : "idle";
        }
    }

    public class GolfCartController : MonoBehaviour
    {
    }

    // Tuning shared by every golf cart.
    public class GolfCartControllerDefinition : ScriptableObject
    {
        public float AccelerationMaxSpeed { get; set; } = 12f;
        public float TorqueCurveMultiplier { get; set; } = 1f;
        public float TorqueCurveBoostMultiplier { get; set; } = 1.5f;
        public float GravityForce { get; set; } = 20f;
        public float SteeringMaxSpeed { get; set; } = 8f;
    }

    // Tuning of the Knight V.
    public class KnightVControlDefinition : ScriptableObject
    {
        public float MaxVelocity { get; set; } = 14f;
        public float MaxForwardAcceleration { get; set; } = 9f;
        public float JumpForce { get; set; } = 6f;
    }

    // The player's riding of a Knight V (on the player, inactive while not riding).
    public class PlayerKnightVAction : MonoBehaviour
    {
        public Rigidbody _rigidbody;
        internal bool _riding;

        public bool IsActive() => _riding && _rigidbody != null;
    }
}
