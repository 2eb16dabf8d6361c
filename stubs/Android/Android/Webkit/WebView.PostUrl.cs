// Stands in for android.webkit: WebView.PostUrl, a form posted from the page on show (as a test pays on the card payment page); a redirect is offered to the client first.
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using Android.OS;

namespace Android.Webkit
{
    public partial class WebView
    {
        public void PostUrl(string url, byte[] postData)
        {
            var load = ++_load;
            var looper = Looper.MainLooper;
            looper.OperationStarted();
            System.Threading.Tasks.Task.Run(async () =>
            {
                try
                {
                    string text = null, next = null;
                    try
                    {
                        using var content = new ByteArrayContent(postData);
                        content.Headers.ContentType = new MediaTypeHeaderValue("application/x-www-form-urlencoded");
                        using var response = await Http.PostAsync(url, content);
                        if ((int)response.StatusCode / 100 == 3 && response.Headers.Location != null)
                            next = new System.Uri(new System.Uri(url), response.Headers.Location).ToString();
                        else
                            text = await response.Content.ReadAsStringAsync();
                    }
                    catch (HttpRequestException e)
                    {
                        // A failed request shows this text as the page, while Android also reports
                        // the failure to the client's OnReceivedError.
                        text = "Webpage not available: " + e.Message;
                    }
                    looper.Invoke(() =>
                    {
                        if (load != _load)
                            return;
                        if (next == null)
                            Show(url, text);
                        else if (!_client.ShouldOverrideUrlLoading(this, new WebResourceRequest(Android.Net.Uri.Parse(next))))
                            LoadUrl(next);
                    });
                }
                finally
                {
                    looper.OperationCompleted();
                }
            });
        }
    }
}
