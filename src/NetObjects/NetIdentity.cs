using System;
using System.Collections.Generic;
using System.Linq;
using KeyValueStorage;
using Transport;
using UnityEngine;
using System.Collections;
using NewNetMsg;

namespace NetObjects {
	[DisallowMultipleComponent]
	public sealed class NetIdentity : MonoBehaviour  {
	
		public event Action Removed = delegate {};

		[SerializeField]
		private float m_SerializationInterval = 0.1f;

		public Transport.Client LocalClient { get; private set; }

		public GameServiceLocator Locator { get; private set; }

		/// <summary>
		/// Может вернуть null, в случае неинициализированного объекта.
		/// </summary>
		public IKVObjectSlave Object { get; private set; }

		public bool Initialized { get; private set; }

		public bool Ready { get { return Initialized && LocalClient.Connected; } }

		public bool Authority { get; private set; }

		public UID UID { get { return Object != null ? Object.UID : (UID)0u; } }
		public Index Index { get { return Object != null ? Object.TileIndex : Index.Invalid; } }

		[HideInInspector]
		[SerializeField]
		private bool m_FoundBehaviours = false;
		[SerializeField, HideInInspector]
		private List<NetBehaviour> m_BehavioursWithDataByOrder;
		[SerializeField, HideInInspector]
		private List<NetBehaviour> m_BehavioursIncludingWithoutDataByOrder;
		[HideInInspector, SerializeField]
		private List<uint> m_SortedNetDataTypes;

		private void FindObjectBehaviours() {
			var allBehaviours = GetComponents<NetBehaviour>().Where(b => b != null).ToList();
			var behavioursWithoutData = new List<NetBehaviour>();

			// Находим поведения без данных
			for (int i = 0; i < allBehaviours.Count; i++) {
				if (allBehaviours[i].DataType == NetDataType.None) {
					behavioursWithoutData.Add(allBehaviours[i]);
					allBehaviours.RemoveAt(i);
					i--;
				}
			}

			// Проверяем на одинаковые DataType. Их быть не должно
			if (NetBehaviour.HasOrderDuplicates(allBehaviours)) {
				var errors = NetBehaviour.RemoveOrderDuplicates(allBehaviours);
				Debug.LogError(
					"Duplicate behaviours in " + gameObject.name + "\n" + errors
				);
			}

			allBehaviours.Sort((x, y) => x.SerializeOrder.CompareTo(y.SerializeOrder));
			
			m_BehavioursWithDataByOrder = allBehaviours.ToList();
			m_BehavioursIncludingWithoutDataByOrder = allBehaviours.ToList();
			m_BehavioursIncludingWithoutDataByOrder.AddRange(behavioursWithoutData);

			m_SortedNetDataTypes = m_BehavioursWithDataByOrder.Select(x => x.DataType.Type).ToList();
			
			m_FoundBehaviours = true;
		}

		/// <summary>
		/// Возвращает отсортированный по порядку список NetBehaviour с данными.
		/// </summary>
		private List<NetBehaviour> GetBehavioursWithData() {
			if (!m_FoundBehaviours) FindObjectBehaviours();
			
			return m_BehavioursWithDataByOrder;
		}

		private List<NetBehaviour> GetBehavioursAll() {
			if (!m_FoundBehaviours) FindObjectBehaviours();
			
			return m_BehavioursIncludingWithoutDataByOrder;
		}

		private bool GetBehaviourWithData(NetDataType type, out NetBehaviour result) {
			if (!m_FoundBehaviours) FindObjectBehaviours();

			var i = m_SortedNetDataTypes.BinarySearch(type.Type);
			if (i >= 0) {
				result = m_BehavioursWithDataByOrder[i];
			} else {
				result = null;
			}

			return i >= 0;
		}

		private void OnValidate() {
			FindObjectBehaviours();
		}

		public float SerializationInterval { get { return m_SerializationInterval; } }

		public void TryInitialize(IKVObjectSlave obj, GameServiceLocator locator) {
			if (obj == null) {
				Destroy();
				throw new NullReferenceException();
			}
			Authority = obj.Authority;
			Locator = locator;
			LocalClient = locator.Client;
			Object = obj;
			m_MyListener = new NetIdentityListener(this);
			Object.Listener = m_MyListener;
			if (!m_FoundBehaviours) FindObjectBehaviours();
			RestoreBehaviours();
		}

		public ushort TileCode { get { return Object.TileCode; } }

		public void UpChangeTileCode(ushort tileCode) {
			Object.UpChangeTileCode(tileCode);
		}

		private bool AnyBehaviourDirty() {
			var behaviours = GetBehavioursWithData();
			for (int i = 0; i < behaviours.Count; i++) {
				if (behaviours[i].Dirty) {
					return true;
				}
			}
			return false;
		}

		private float m_LastSerializationTime = 0;

		/// <summary>
		/// Вызывает методы PreloadUpdate у behaviours.
		/// Если у объекта authority=true и есть изменения, то сериализует данные и отправляет апчендж
		/// </summary>
		public void NetUdpate(bool forceUpdate = false) {
			if (!Ready) return;

			var behaviours = GetBehavioursAll();
			for (int i = 0; i < behaviours.Count; i++) {
				behaviours[i].PreloadUpdate();
			}

			if (!Authority) return;

			// Ждём, пока интервал сериализотора не станет больше минимального.
			if (!forceUpdate && (Time.unscaledTime - m_LastSerializationTime) <= m_SerializationInterval) return;
			m_LastSerializationTime = Time.unscaledTime;

			if (AnyBehaviourDirty()) SerializeAndUpChange();
		}

		private void SerializeAndUpChange() {
			var serializedData = NetBehaviour.SerializeObject(GetBehavioursWithData());
			Object.UpChange(serializedData, FormatVersion.v0_12_10);
		}

		public void Remove(float delay = 0f) {
			if (this == null || gameObject == null) return;
			Locator.ObjectCreator.RequestDelete(UID, delay);
			this.Removed.Invoke();
		}

		public void Destroy(float delay = 0f) {
			GameObject.Destroy(gameObject, delay);
		}
		
		void OnDestroy() {
			if (Object == null) {
				// Если объект не был проинициализирован
				return;
			}
			#if UNITY_EDITOR
			if (!Serializator.Instance.IsPlaying) {
				return;
			}
			#endif
			if (Object.Listener == m_MyListener) {
				Object.Listener = null;
			}
		}
		
		#region транзакции

		[NonSerialized]
		readonly HashSet<NetBehaviour> m_CachedUncreatedBehaviours = new HashSet<NetBehaviour>();
		readonly Dictionary<short, object> m_RPCHandlers = new Dictionary<short, object>(10);
		readonly Dictionary<short, object> m_CommandHandlers = new Dictionary<short, object>(10);

		readonly Dictionary<short, Action<byte[]>> m_RawRPCHandlers = new Dictionary<short, Action<byte[]>>();
		readonly Dictionary<short, Action<byte[]>> m_RawCommandHandlers = new Dictionary<short, Action<byte[]>>();

		class NetIdentityListener : IKVObjectSlaveListener {
			readonly NetIdentity m_Identity;

			public NetIdentityListener(NetIdentity identity) {
				m_Identity = identity;
			}

			public void AuthorityChanged(bool hasAuthority) {
				m_Identity.AuthorityUpdate(hasAuthority);
			}

			public void DownChange() {
				if (m_Identity.Authority) return;
				m_Identity.RestoreBehaviours();
			}
			public void ReceiveCommand<T>(T cmd) where T : CmdMsgBase {
				HandleMessage(cmd, m_Identity.m_CommandHandlers);
			}
			public void ReceiveRpc<T>(T rpc) where T : RpcMsgBase {
				HandleMessage(rpc, m_Identity.m_RPCHandlers);
			}
			void HandleMessage<T>(T msg, Dictionary<short, object> handleDict) where T : CustomMsgBase, IAddressedMsg {
				object handler;
				if(handleDict.TryGetValue((short)msg.MsgType, out handler)) {
					var handlerT = handler as Action<T>;
					if (handlerT != null) {
						handlerT.Invoke(msg);
					} else if (handler is Delegate typed && typed.GetType().GetGenericArguments()[0].IsInstanceOfType(msg)) {
						typed.DynamicInvoke(msg);
					} else {
						Debug.LogError("Wrong handler type for " + msg.MsgType + ": " + handler.GetType() + " at " + m_Identity.gameObject.name, m_Identity);
					}
				}
			}

			public void ReceiveRawCommand(short msgType, byte[] cmd) {
				Action<byte[]> handler;
				if(m_Identity.m_RawCommandHandlers.TryGetValue(msgType, out handler)) {
					handler(cmd);
				}
			}
			public void ReceiveRawRpc(short msgType, byte[] rpc) {
				Action<byte[]> handler;
				if(m_Identity.m_RawRPCHandlers.TryGetValue(msgType, out handler)) {
					handler(rpc);
				}
			}
			
			public void ForceUpChange() {
				m_Identity.SerializeAndUpChange();
			}
		}

		NetIdentityListener m_MyListener = null;


		static readonly Dictionary<Type, short> s_MsgTypeCache = new Dictionary<Type, short>(20);
		static short GetMsgType<T>() where T : CustomMsgBase, new() {
			short msgType;
			if(!s_MsgTypeCache.TryGetValue(typeof(T), out msgType)) {
				s_MsgTypeCache.Add(typeof(T), msgType = (short)new T().MsgType);
			}
			return msgType;
		}

		public void RegisterRPCHandler<T>(Action<T> handler) where T : RpcMsgBase, new() {
			m_RPCHandlers[GetMsgType<T>()] = handler;
		}

		public void RegisterCommandHandler<T>(Action<T> handler) where T : CmdMsgBase, new() {
			m_CommandHandlers[GetMsgType<T>()] = handler;
		}


		public void RegisterRawRPCHanlder(short msgType, Action<byte[]> handler) {
			m_RawRPCHandlers[msgType] = handler;
		}
		public void RegisterRawCommandHandler(short msgType, Action<byte[]> handler) {
			m_RawCommandHandlers[msgType] = handler;
		}
		

		public void SendRpc<T>(T rpc, bool invokeLocally, Channel channel = Channel.ReliableFragmentedSequenced, bool forceLaunder = true) where T : RpcMsgBase {
			if (!Ready) return;
			rpc.Receiver = (uint)UID;
			Object.SendRPC(rpc, invokeLocally, channel, forceLaunder);
		}

		public void SendRollbackCommand<T>(T cmd) where T : RollbackCommand {
			LocalClient.SendRollbackCommand(cmd);
		}

		public void SendCommand<T>(T cmd) where T : CmdMsgBase {
			if (!Ready) return;
			if(!((UID)cmd.Receiver).IsValid)
				cmd.Receiver = (uint)UID;
			Object.SendCommand(cmd);
		}
		
		public void SendRawRpc(short msgType, byte[] rpc, bool invokeLocally, Channel channel = Channel.ReliableFragmentedSequenced, bool forceLaunder = true) {
			if (!Ready) return;
			Object.SendRawRpc(msgType, rpc, invokeLocally, channel, forceLaunder);
		}

		public void SendRawCommand(short msgType, byte[] rpc) {
			if (!Ready) return;
			Object.SendRawCommand(msgType, rpc);
		}

		#endregion

		public void TryTransactionWithSelf(Action onSuccess, Action onFailure = null) {
			if (m_TransactionState == null) {
				// Ленивая инициализация
				m_TransactionState = new IdleTransactionState(this);
			}
			m_TransactionState.TryTransactionWithSelf(onSuccess, onFailure);
		}
		
		public void TryTransactionWithSelfSimple(Action onSuccess, Action onFailure = null) {
			if (Authority) {
				// Транзакции нет, нет синхронизации
				onSuccess();
				return;
			}
			TryTransactionWithSelf(() => { onSuccess(); FinishTransactionWithSelf(); }, onFailure);
		}

		public void FinishTransactionWithSelf() {
			if (m_TransactionState == null) {
				// Ленивая инициализация
				m_TransactionState = new IdleTransactionState(this);
			}
			m_TransactionState.FinishTransactionWithSelf();
		}
		
		abstract class TransactionState {
			protected readonly NetIdentity Identity;

			public abstract void TryTransactionWithSelf(Action onSuccess, Action onFailure = null);
			public abstract void FinishTransactionWithSelf();

			public TransactionState(NetIdentity identity) {
				this.Identity = identity;
			}
		}
		class IdleTransactionState : TransactionState {

			public IdleTransactionState(NetIdentity identity) : base(identity) { }

			public override void FinishTransactionWithSelf() {
				Debug.LogError("Can't finish transaction in idle state");
			}
			public override void TryTransactionWithSelf(Action onSuccess, Action onFailure = null) {
				Identity.m_TransactionState = new WaitingTransactionState(Identity);
				Identity.TryTransactionWithSelf(onSuccess, onFailure);
			}
		}
		class WaitingTransactionState : TransactionState {
			List<Action> m_OnSuccess = new List<Action>();
			List<Action> m_OnFailure = new List<Action>();

			public WaitingTransactionState(NetIdentity identity) : base(identity) {
				Identity.LocalClient.TryTransaction(new[] { Identity.UID }, (ushort key, bool onSuccess) => {
					if (onSuccess) {
						Identity.m_TransactionState = new ActiveTransactionState(Identity, key, m_OnSuccess.Count);
						foreach (var successfulOnSuccess in m_OnSuccess) {
							successfulOnSuccess();
						}
					} else {
						Identity.m_TransactionState = new IdleTransactionState(Identity);
						foreach (var failedOnFailure in m_OnFailure) {
							failedOnFailure();
						}
					}
				});
			}
			
			public override void FinishTransactionWithSelf() {
				Debug.LogError("Can't finish transaction in waiting state");
			}
			public override void TryTransactionWithSelf(Action onSuccess, Action onFailure = null) {
				if (onSuccess == null) {
					throw new ArgumentNullException("onSuccess");
				}
				m_OnSuccess.Add(onSuccess);
				if (onFailure != null) {
					m_OnFailure.Add(onFailure);
				}
			}
		}
		class ActiveTransactionState : TransactionState {
			readonly ushort m_Key;
			int m_Waiters;

			public ActiveTransactionState(NetIdentity identity, ushort key, int waiters) : base(identity) {
				if (key == 0) {
					throw new ArgumentOutOfRangeException("key");
				}
				if (waiters <= 0) {
					throw new ArgumentOutOfRangeException("waiters");
				}
				m_Key = key;
				m_Waiters = waiters;
			}

			public override void TryTransactionWithSelf(Action onSuccess, Action onFailure = null) {
				m_Waiters++;
				onSuccess();
			}
			public override void FinishTransactionWithSelf() {
				m_Waiters--;
				if (m_Waiters == 0) {
					Identity.LocalClient.FinishTransaction(m_Key);
					Identity.m_TransactionState = new IdleTransactionState(Identity);
				}
			}
		}
		TransactionState m_TransactionState = null;
		
		private void AuthorityUpdate(bool hasAuthority) {
			Authority = hasAuthority;
			if (Authority) {
				RestoreBehaviours();
				Object.Launder();
			}

			if (!Ready) return;
			
			var behaviours = GetBehavioursAll();
			for (int i = 0; i < behaviours.Count; i++) {
				behaviours[i].OnAuthority(hasAuthority);
			}
		}
		
		string m_InitStatus = "Never inited";
		
		/// <summary>
		/// DEBUG ONLY
		/// Список имен поведений вместе с флагом, нужно ли отображать их в отладке.
		/// </summary>
		static Dictionary<string, bool> m_BehaviourNames = new Dictionary<string, bool>();
		
		/// <summary>
		/// Возвращает имена поведений, собранные для отладки.
		/// </summary>
		public static IEnumerable<string> BehaviourNames {
			get {
				return m_BehaviourNames.Keys;
			}
		}

		public static void DisplayBehaviourDebugInfo(string name, bool enable) {
			if (!m_BehaviourNames.ContainsKey(name)) throw new ArgumentException("name");
			m_BehaviourNames[name] = enable;
		}
		
		private void RestoreBehaviours() {
			if (Object.Data == null) {
				// Если объект уже проинициализирован, то Data==null означает баг
				if (Ready) {
					Debug.LogError(gameObject.name
								   + " already initialized, but Data is null!");
				}

				// Ничего не делаем, ждём когда сервер пришлёт нам валидные данные
				m_InitStatus = "Object.Data is null";
				return;
			}

			#region десериализация

			if (!Initialized) {
				// Находим все behaviour-ы, а потом удаляем из списка те behaviour-ы, которые были десериализованы
				m_CachedUncreatedBehaviours.Clear();
				foreach (var behaviour in GetBehavioursWithData()) {
					m_CachedUncreatedBehaviours.Add(behaviour);
				}
			}
			var reader = new NetworkReader(Object.Data);
			List<NetDataType> types;
			try {
				types = NetData.DeserializeTypesHeader(reader);
			} catch (Exception e) {
				Debug.LogException(e, gameObject);
				Debug.LogError("Error deserializing headers at " + gameObject.name);
				return;
			}
			for (int i = 0; i < types.Count; i++) {
				var dataType = types[i];
				var size = reader.ReadUInt16();
				var expectedPosition = reader.Position + size;

				NetBehaviour behaviour;
				if (GetBehaviourWithData(dataType, out behaviour)) {
					// Нашли способ десериализовать объект
					try {
						behaviour.Deserialize(reader, Object.FormatVersion);
					} catch(Exception e) {
						Debug.LogException(e, gameObject);
					}
					if (!Initialized) {
						m_CachedUncreatedBehaviours.Remove(behaviour);
					}
					if (reader.Position != expectedPosition && !behaviour.DontReportDeserializationErrors) {
						Debug.LogErrorFormat("Error while reading behaviour {3} at {2}: {0} expected, {1} read", size, reader.Position, gameObject.name, dataType);
					}
				} else {
					// Не нашли класс для десериализации
					Debug.LogWarningFormat("Unused type while reading at {1}: {0}", dataType.Name, gameObject.name);
				}

				bool lastCycle = i == types.Count - 1;

				if ((lastCycle ? expectedPosition > reader.Length : expectedPosition >= reader.Length) && !behaviour.DontReportDeserializationErrors) {
					Debug.LogErrorFormat("Unexpected end at {0}, expected to read {1}", reader.Length, expectedPosition);
					break;
				}

				if (!lastCycle) {
					// Перескакиваем к следующему behaviour-у
					reader.Seek(expectedPosition);
				}
			}

			if (!Initialized && m_CachedUncreatedBehaviours.Count > 0) {
				if (!Authority) {
					var names = string.Join(
						"\n",
						(from behaviour in m_CachedUncreatedBehaviours
						 select behaviour.GetType().ToString()).ToArray()
					);
					m_InitStatus = "Waiting to create:\n" + names;
					return;
				} else {
					foreach (var toCreate in m_CachedUncreatedBehaviours) {
						toCreate.CreateInitialData();
						toCreate.SetDirty("created behaviours");
					}
				}
			}

			#endregion

			#region Инициализация

			if (!Ready) {
				// Если мы дошли хотя бы до здесь, то инициализация выполнена
				Initialized = true;
				m_InitStatus = "Initialized";

				var behaviours = GetBehavioursAll();

				foreach (var behaviour in behaviours) {
					try {
						behaviour.OnInit(Authority);
					}
					catch (Exception e) {
						Debug.LogException(e);
					}
				}
				foreach (var behaviour in behaviours) {
					try {
						behaviour.OnAuthority(Authority);
					}
					catch (Exception e) {
						Debug.LogException(e);
					}
				}
			}

			#endregion
		}
		

		
		
		public string DebugInfo {
			get {
				try {
					var profiler = Locator != null ? Locator.DebugSettings : new DebugSettings();

					var info = Object != null
						       ? String.Format("{0} {1} size: {2} hash: {5} init: {3} ({4})", 
							       Authority ? "L" : "R",
							       UID,
							       Object.Data.Length,
							       Ready,
							       m_InitStatus,
							       Object.GetHashCode()
						       ) : (IsPlaying ? "NO DATA" : "(EDITOR)");

					var showBehaviourStats = !IsPlaying || profiler.DisplayBehaviours;
					
					var behaviours = GetBehavioursAll();
					if (showBehaviourStats) {
						foreach (var behaviour in behaviours) {
							if (ShouldDisplayName(GetBehaviourTypeName(behaviour))) {
								info += "\n " + string.Format("[{0}] {1}", behaviour.SerializeOrder, GetBehaviourTypeName(behaviour));
								var debugInfo = behaviour.DebugInfo;
								if (!string.IsNullOrEmpty(debugInfo)) {
									info += "\n    " + debugInfo.Replace("\n", "\n    ");
								} else {
									info += "(DebugInfo is null or empty)";
								}
							}
						}
					}
					if (profiler.CollectStoreNetStats) {
						var lastUpdateAvg = KVObjectSlaveStat.Avg(Object.LastUpdates(profiler.LastUpdateStats).ToList(), profiler.LastUpdateStats);
						info += "\n" + "Dirty: " + behaviours.Any(b=>b.Dirty) + " Send: " + lastUpdateAvg.TotalSend + " Receive: " + lastUpdateAvg.TotalReceive;
					}
					return info;
				}catch (Exception e) {
					return e.ToString();
				}
			}
		}

		private string GetBehaviourTypeName(NetBehaviour behaviour) {
			if (!m_BehaviourTypeNames.ContainsKey(behaviour)) {
				var parts = behaviour.GetType().ToString().Split('.');
				string behaviourName = parts[parts.Length - 1];

				m_BehaviourTypeNames[behaviour] = behaviourName;
			}
			return m_BehaviourTypeNames[behaviour];
		}
		
		private bool IsPlaying {
			get {
#if UNITY_EDITOR
				return Serializator.Instance.IsPlaying;
#else
				return true;
#endif
			}
		}

		static bool ShouldDisplayName(string behaviourName) {
			bool display;
			if (!m_BehaviourNames.TryGetValue(behaviourName, out display)) {
				m_BehaviourNames[behaviourName] = true;
				// Если список пуст - все флаги true
				return true;
			} else {
				return display;
			}
		}

		/// Dictionary из имён behaviour-ов на нём.
		Dictionary<NetBehaviour, string> m_BehaviourTypeNames = new Dictionary<NetBehaviour, string>();

		public void ToggleAllBehaviours(bool isActive) {
			foreach (var b in GetBehavioursAll()) {
				b.enabled = isActive;
			}
		}
	}
}
