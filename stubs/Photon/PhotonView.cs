// Stand-in for Photon PUN's PhotonView, Photon.MonoBehaviour (a behaviour with its photonView), the
// PunRPC attribute and PhotonMessageInfo. A view has a view id (registered for PhotonView.Find), an
// owner and the instantiation data; an RPC runs the [PunRPC] methods of that name on the behaviours
// of the view's GameObject, adding a PhotonMessageInfo when a method's last parameter takes one.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

[AttributeUsage(AttributeTargets.Method)]
public class PunRPC : Attribute { }

public struct PhotonMessageInfo
{
    public PhotonMessageInfo(PhotonPlayer player, double timestamp, PhotonView view)
    {
        this.timestamp = timestamp;
    }

    public readonly double timestamp;
}

public class PhotonView : MonoBehaviour
{
    static readonly Dictionary<string, MethodInfo[]> rpcMethods = new Dictionary<string, MethodInfo[]>();

    int id;

    public int viewID
    {
        get { return id; }
        set { PhotonNetwork.Unregister(this); id = value; PhotonNetwork.Register(this); }
    }

    // The actor that owns the view; 0 for a scene object, which the master client controls.
    public int ownerId { get; internal set; }
    public object[] instantiationData { get; internal set; }

    public new PhotonPlayer owner { get { return PhotonNetwork.FindPlayer(ownerId); } }

    public bool isMine
    {
        get { return ownerId == PhotonNetwork.player.ID || (ownerId == 0 && PhotonNetwork.isMasterClient); }
    }

    public static PhotonView Find(int viewID) { return PhotonNetwork.FindView(viewID); }

    public void RPC(string methodName, PhotonTargets target, params object[] parameters)
    {
        PhotonNetwork.RPC(this, methodName, target, false, parameters);
    }

    // Sets the fields that a copy of this view takes over, without registering the id.
    internal void Stamp(int viewId, int owner, object[] data)
    {
        id = viewId;
        ownerId = owner;
        instantiationData = data;
    }

    void OnDestroy() { PhotonNetwork.Unregister(this); }

    internal void ExecuteRpc(string methodName, object[] args, PhotonMessageInfo info)
    {
        bool found = false;
        foreach (MonoBehaviour behaviour in GetComponents<MonoBehaviour>())
        {
            MethodInfo method = RpcMethods(behaviour.GetType(), methodName).FirstOrDefault(m => Takes(m, args));
            if (method == null) continue;
            found = true;
            object[] values = method.GetParameters().Length == args.Length ? args : args.Concat(new object[] { info }).ToArray();
            try
            {
                object result = method.Invoke(behaviour, values);
                if (result is IEnumerator) behaviour.StartCoroutine((IEnumerator)result);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }
        if (!found)
            Debug.LogError("PhotonView with ID " + id + " has no method \"" + methodName + "\" marked with the [PunRPC] attribute that takes "
                + args.Length + " argument(s) of these types.");
    }

    static MethodInfo[] RpcMethods(Type type, string methodName)
    {
        string key = type.FullName + ":" + methodName;
        MethodInfo[] methods;
        if (rpcMethods.TryGetValue(key, out methods)) return methods;
        var found = new List<MethodInfo>();
        var overridden = new HashSet<MethodInfo>();
        for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                if (m.Name == methodName && m.IsDefined(typeof(PunRPC), true) && overridden.Add(m.GetBaseDefinition())) found.Add(m);
        return rpcMethods[key] = found.ToArray();
    }

    static bool Takes(MethodInfo method, object[] args)
    {
        ParameterInfo[] parameters = method.GetParameters();
        bool withInfo = parameters.Length == args.Length + 1 && parameters[args.Length].ParameterType == typeof(PhotonMessageInfo);
        if (parameters.Length != args.Length && !withInfo) return false;
        for (int i = 0; i < args.Length; i++)
        {
            Type type = parameters[i].ParameterType;
            if (args[i] == null ? type.IsValueType : !type.IsInstanceOfType(args[i])) return false;
        }
        return true;
    }
}

namespace Photon
{
    public class MonoBehaviour : UnityEngine.MonoBehaviour
    {
        public PhotonView photonView { get { return GetComponent<PhotonView>(); } }
    }
}
