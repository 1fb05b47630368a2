/*
 * Sends HTTP requests with Unity's WWW through a static API. Start stores this object's GameObject
 * as root, and each Get adds a short-lived Request component there. That component runs the
 * transfer as a coroutine, calls back with the response text or with null on error, then destroys
 * itself. A shared static form, built by MakeForm and the Add methods before Get, turns the
 * request into a POST when it holds data.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

public class HttpRequest : MonoBehaviour {
    public delegate void onComplete(string response);

    private class Request : MonoBehaviour {
        public void Async(string url, onComplete callback) {
            StartCoroutine(AsyncRequest(url, callback));
        }

        private IEnumerator AsyncRequest(string url, onComplete callback) {
            WWW www;

            // The form is read when the coroutine starts and is not cleared afterwards, so later
            // Get calls send the same fields until MakeForm replaces it.
            if (mForm == null) {
                www = new WWW(url);                
            }
            else if (mForm.data.Length == 0) {
                www = new WWW(url);
            }
            else {
                www = new WWW(url, mForm.data);
            }

            yield return (www);

            if (!string.IsNullOrEmpty(www.error)) {
                Debug.Log("HttpRequest failed: " + www.error);
                callback(null);
                // Only the Request component is destroyed; root stays in place for later calls.
                Destroy(this);
                yield break;
            }

            callback(www.text);
            Destroy(this);
        }
    }

    private static WWWForm mForm;

    private static GameObject root;

    static float mTimeout = -1f;

    void Start() {
        root = gameObject;
    }

    public static void Get(string url, onComplete callback) {

        // root is set in Start, so Get needs an enabled HttpRequest whose Start has already run.
        Request r = root.AddComponent<Request>();
        r.Async(url, callback);

    }

    public float Timeout {
        get { return mTimeout; }
        set { mTimeout = value; }
    }

    public static void MakeForm() {
        mForm = new WWWForm();
        mTimeout = -1f;
    }

    /// <summary>
    /// MakeForm must be called first, since mForm starts out null.
    /// </summary>
    public static void AddData(string fieldName, string value) {
        mForm.AddField(fieldName, value);
    }

    public static void AddBinaryData(string fieldName, byte[] contents) {
        mForm.AddBinaryData(fieldName, contents);
    }

    public static void AddBinaryData(string fieldName, byte[] contents, string fileName) {
        mForm.AddBinaryData(fieldName, contents, fileName);
    }

    public static void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType) {
        mForm.AddBinaryData(fieldName, contents, fileName, mimeType);
    }
}
