// Stand-in for Photon PUN's PhotonStream, the stream OnPhotonSerializeView writes to or reads from:
// a writing stream collects what SendNext gets; a reading stream built on those values gives them
// back in order through ReceiveNext.
using System.Collections.Generic;
using UnityEngine;

public class PhotonStream
{
    readonly List<object> data;

    public PhotonStream(bool write, object[] incomingData)
    {
        isWriting = write;
        data = incomingData == null ? new List<object>() : new List<object>(incomingData);
    }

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

    public object[] ToArray() { return data.ToArray(); }
}
