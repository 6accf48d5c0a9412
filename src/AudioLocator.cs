/*
 * Gives callers one global place to get the audio service: GetAudio returns whatever Provide
 * registered, or a shared do-nothing NullAudioController until then.
 */
using UnityEngine;

public class AudioLocator {

	private static Audio SERVICE;

	private static NullAudioController NULLSERVICE = new NullAudioController();	

	public static Audio GetAudio() {
		return SERVICE ?? NULLSERVICE;
	}
	
	public static void Provide(Audio service) {
		if(service != null) {
			SERVICE = service;
		} else {
            DebugController.LogWarning("Audio-Service not set, returning NULL-Service!");
            DebugController.LogWarning("Make sure the AudioController-Prefab has been added to the scene!");
			// A null argument stores the no-op service instead, with two warnings logged.
			SERVICE = NULLSERVICE;
		}
    }
}
