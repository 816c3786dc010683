/*
 * Sends one HTTP request as a short-lived component and hands the response to an optional
 * callback. The static Post, Get and Request helpers add a new AsyncRequestString through
 * ComponentFactory and fill its fields with chained setters. Unity's coroutine Start then builds
 * the WWW request and waits for it. GET sends formData as escaped query-string pairs, while other
 * methods send it as WWWForm fields. When the request ends, the callback receives a GraphResult,
 * the WWW is disposed and the component destroys itself.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Facebook.Unity
{
    internal class AsyncRequestString : MonoBehaviour
    {
        private Uri url;
        private HttpMethod method;
        private IDictionary<string, string> formData;
        private WWWForm query;
        private FacebookDelegate<IGraphResult> callback;

        internal static void Post(
            Uri url,
            Dictionary<string, string> formData = null,
            FacebookDelegate<IGraphResult> callback = null)
        {
            Request(url, HttpMethod.POST, formData, callback);
        }

        internal static void Get(
            Uri url,
            Dictionary<string, string> formData = null,
            FacebookDelegate<IGraphResult> callback = null)
        {
            Request(url, HttpMethod.GET, formData, callback);
        }

        internal static void Request(
            Uri url,
            HttpMethod method,
            WWWForm query = null,
            FacebookDelegate<IGraphResult> callback = null)
        {
            // The setters finish before Start runs, because Unity calls Start later and not inside
            // AddComponent, so every field is set by the time the request is built.
            ComponentFactory.AddComponent<AsyncRequestString>()
                .SetUrl(url)
                .SetMethod(method)
                .SetQuery(query)
                .SetCallback(callback);
        }

        /// <summary>
        /// Post and Get pass a Dictionary, which converts to IDictionary but not to WWWForm, so
        /// they always resolve to this overload, even with a null formData.
        /// </summary>
        internal static void Request(
            Uri url,
            HttpMethod method,
            IDictionary<string, string> formData = null,
            FacebookDelegate<IGraphResult> callback = null)
        {
            ComponentFactory.AddComponent<AsyncRequestString>()
                .SetUrl(url)
                .SetMethod(method)
                .SetFormData(formData)
                .SetCallback(callback);
        }

        internal IEnumerator Start()
        {
            WWW www;
            if (this.method == HttpMethod.GET)
            {
                // Picks the joiner for the query string. For a URL without '?' and pairs a=1 and
                // b="x y", the suffix becomes ?a=1&b=x%20y&, and with no formData it is just "?".
                string urlParams = this.url.AbsoluteUri.Contains("?") ? "&" : "?";
                if (this.formData != null)
                {
                    foreach (KeyValuePair<string, string> pair in this.formData)
                    {
                        urlParams += string.Format("{0}={1}&", Uri.EscapeDataString(pair.Key), Uri.EscapeDataString(pair.Value));
                    }
                }

                var headers = new Dictionary<string, string>();
                headers["User-Agent"] = Constants.GraphApiUserAgent;

                // A GET sends no body, so its data travels only in the URL, with the User-Agent
                // set as a request header.
                www = new WWW(string.Concat(this.url, urlParams), null, headers);
            }
            else
            {
                // A caller's WWWForm is reused and extended in place; otherwise an empty form is
                // made so that fields can be added.
                if (this.query == null)
                {
                    this.query = new WWWForm();
                }

                if (this.method == HttpMethod.DELETE)
                {
                    // DELETE is sent as a form request carrying a method=delete field rather than
                    // as a separate HTTP verb.
                    this.query.AddField("method", "delete");
                }

                if (this.formData != null)
                {
                    foreach (KeyValuePair<string, string> pair in this.formData)
                    {
                        this.query.AddField(pair.Key, pair.Value);
                    }
                }

                this.query.headers["User-Agent"] = Constants.GraphApiUserAgent;

                www = new WWW(this.url.AbsoluteUri, this.query);
            }

            // Yielding the WWW suspends the coroutine until the download finishes, whether it
            // succeeds or fails.
            yield return www;

            if (this.callback != null)
            {
                // The callback gets its result while www is still undisposed; Dispose and Destroy
                // only follow afterwards.
                this.callback(new GraphResult(www));
            }

            www.Dispose();
            // Destroys only this component, not the GameObject it was added to.
            UnityEngine.Object.Destroy(this);
        }

        /// <summary>
        /// Each setter returns this so the static helpers can chain them in one expression.
        /// </summary>
        internal AsyncRequestString SetUrl(Uri url)
        {
            this.url = url;
            return this;
        }

        internal AsyncRequestString SetMethod(HttpMethod method)
        {
            this.method = method;
            return this;
        }

        internal AsyncRequestString SetFormData(IDictionary<string, string> formData)
        {
            this.formData = formData;
            return this;
        }

        internal AsyncRequestString SetQuery(WWWForm query)
        {
            this.query = query;
            return this;
        }

        internal AsyncRequestString SetCallback(FacebookDelegate<IGraphResult> callback)
        {
            this.callback = callback;
            return this;
        }
    }
}
