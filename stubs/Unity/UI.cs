// Stand-in for Unity's UI, event system, web requests and TextMeshPro (not rebuilt): only the members that are called.
// UnityWebRequest does real HTTP through HttpClient, synchronously.
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Text : Component { public string text = ""; }

    public class InputField : Component { public string text = ""; }

    public class Button : Component
    {
        public UnityEvent onClick { get; set; } = new();

        // Listeners added at run time are not copied.
        internal override Component Clone() => new Button();
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.Component
    {
        public string text = "";
        public UnityEngine.Color color = UnityEngine.Color.white;
    }
}

namespace UnityEngine.EventSystems
{
    public class PointerEventData { }

    public interface IPointerEnterHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerDownHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler { void OnPointerUp(PointerEventData eventData); }
}

namespace UnityEngine.Networking
{
    public class WWWForm
    {
        internal readonly Dictionary<string, string> fields = new();
        /// <summary>
        /// A repeated field name overwrites the earlier value in this stub, whereas Unity's WWWForm
        /// keeps both fields.
        /// </summary>
        public void AddField(string fieldName, string value) => fields[fieldName] = value;
    }

    public class DownloadHandler { public string text = ""; }

    public class UnityWebRequest
    {
        readonly HttpRequestMessage request;
        public int timeout;
        public bool isNetworkError;
        public long responseCode;
        public string error;
        public DownloadHandler downloadHandler = new();

        UnityWebRequest(HttpMethod method, string uri) => request = new HttpRequestMessage(method, uri);

        public static UnityWebRequest Get(string uri) => new(HttpMethod.Get, uri);

        public static UnityWebRequest Post(string uri, WWWForm formData) =>
            new(HttpMethod.Post, uri) { request = { Content = new FormUrlEncodedContent(formData.fields) } };

        public void SetRequestHeader(string name, string value) => request.Headers.TryAddWithoutValidation(name, value);

        // The request is sent here and is complete when the operation is yielded.
        public AsyncOperation SendWebRequest()
        {
            using var client = new HttpClient { Timeout = timeout > 0 ? TimeSpan.FromSeconds(timeout) : Timeout.InfiniteTimeSpan };
            try
            {
                using var response = client.Send(request);
                responseCode = (long)response.StatusCode;
                // An HTTP error status only sets responseCode here; Unity also fills error for
                // such a response.
                downloadHandler.text = new StreamReader(response.Content.ReadAsStream()).ReadToEnd();
            }
            catch (Exception e) when (e is HttpRequestException or TaskCanceledException)
            {
                isNetworkError = true;
                error = e.Message;
            }
            return new AsyncOperation();
        }
    }
}
