// Stand-in for Photon PUN's PhotonStream, the stream OnPhotonSerializeView writes to or reads from.
// Offline no view is serialized, so no stream is made here; a stream would read back in order what
// was sent to it.
using System.Collections.Generic;
using UnityEngine;

public class PhotonStream
{
    readonly List<object> data = new List<object>();

    public bool isWriting { get; private set; }
    public int Count { get { return data.Count; } }
    public int currentItem { get; private set; }

    public void SendNext(object obj)
    {
        if (!isWriting) { Debug.LogError("Error: you cannot write/send to a stream that is in reading mode"); return; }
        data.Add(obj);
    }

    public object ReceiveNext()
    {
        if (isWriting) { Debug.LogError("Error: you cannot read this stream that you are writing!"); return null; }
        return data[currentItem++];
    }
}
