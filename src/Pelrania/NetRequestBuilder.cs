namespace Pelrania
{
    using System;
    using System.Collections.Generic;
    using System.Security.Cryptography;
    using System.Text;
    using UnityEngine;

    /// <summary>
    /// ネットリクエスト構築の責任をもたせた構築クラス。
    /// NetServiceInst内部でのみ使用される。
    /// </summary>
    public class NetRequestBuilder
    {
        #region メソッド生成

        /// <summary>
        ///　コンストラクタ HCでは生存期間もナンだかなと思ったので。。 
        /// </summary>
        /// <param name="url"></param>
        public NetRequestBuilder(string url)
        {
            // The endpoint path is kept as the "url" entry: BuildUrlString reads it,
            // BuildParamString skips it, and a later AddParam named "url" throws because the key
            // already exists.
            Params = new SortedDictionary<string, string>();
            Params.Add("url", url);
            ResendPolicy = NetRequestResendPolicy.LAZY;
        }

        #endregion
        #region  プロパティ宣言

        /// <summary>
        ///　パラメータ一覧。キーがparamName、値がparamで一つのパラメータを表す。
        /// 全部
        /// </summary>
        public SortedDictionary<string, string> Params { get; private set; }
        // <summary>
        /// リクエストのタイプ。
        /// </summary>
        public NetRequestType Type { get; set; }
        // <summary>
        /// リクエストの再送ポリシー。
        /// </summary>
        public NetRequestResendPolicy ResendPolicy { get; set; }
        #endregion

        #region パラメータの追加
        /// <summary>
        /// 文字列型のパラメータをビルダー可びーに追加する。
        /// 重複した名前を受け取ったら例外を発生させる
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public NetRequestBuilder AddParam(string name, string value)
        {
            // SortedDictionary.Add throws ArgumentException on a repeated name rather than
            // overwriting.
            Params.Add(name, value);
            return this;
        }

        /// <summary>
        /// 数値型のパラメータをビルダー可びーに追加する。
        /// 重複した名前を受け取ったら例外を発生させる
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public NetRequestBuilder AddParam(string name, int value)
        {
            Params.Add(name, value.ToString());
            return this;
        }

        /// <summary>
        /// オブジェクトのシリアライズ型を追加する
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public NetRequestBuilder AddParam(string name, object value)
        {
            // The object travels as one parameter holding its MiniJSON text.
            Params.Add(name, MiniJSON.Json.Serialize(value));
            return this;
        }

        #endregion

        #region デバッグ用文字列の生成
        /// <summary>
        /// hash値の計算に用いる文字列を生成する
        /// </summary>
        /// <param name="isEncode"></param>
        /// <returns></returns>
        string BuildFullRequestString(bool isEncode = true)
        {
            return BuildUrlString() + "?" + BuildParamString(isEncode);
        }

        // <summary>
        /// パラメータを除くURLの文字列化。
        /// </summary>
        string BuildUrlString()
        {
            // The base comes from whatever service NetServiceLocator returns at call time, so both
            // the signature and the final URL depend on the registered service.
            return NetServiceLocator.GetService().UrlBase + Params["url"];
        }


        // <summary>
        /// Httpリクエストのパラメータ部分を構築する
        /// wwwに渡すためにEncodingなども行う
        /// </summary>
        string BuildParamString(bool isEncode = true)
        {
            StringBuilder builder = new StringBuilder();
            foreach (var pair in Params)
            {
                if (pair.Key == "url") continue;
                // An ampersand goes before every pair but the first, so entries a=1 and b=2 give
                // a=1&b=2.
                if (builder.Length > 0)
                {
                    builder.Append("&");
                }
                builder.Append(isEncode ? WWW.EscapeURL(pair.Key) : pair.Key);
                builder.Append("=");
                builder.Append(isEncode ? WWW.EscapeURL(pair.Value) : pair.Value);
            }
            return builder.ToString();
        }
        #endregion

        #region ハッシュ値の生成
        /// <summary>
        /// リクエスト情報にあるHMAC-SHA256ハッシュを算出する。※改ざん対策。
        /// </summary>
        /// <returns></returns>
        public string GetHMAC()
        {
            // A missing token becomes an empty key rather than passing null to GetBytes.
            byte[] key = Encoding.UTF8.GetBytes(NetServiceLocator.GetService().Token ?? "");

            HMACSHA256 hmac = new HMACSHA256(key);
            // The hash covers the base, path and unescaped parameters; hash and useHash were
            // already removed by BuildRequestWWW, so they never enter the signed text.
            byte[] hashBytes = hmac.ComputeHash(Encoding.UTF8.GetBytes(BuildFullRequestString(false)));
            // Base64 output can contain plus, slash and equals signs, so it is escaped before
            // becoming a parameter value.
            return WWW.EscapeURL(System.Convert.ToBase64String(hashBytes));
        }
        #endregion

        #region WWWインスタンスの構築
        /// <summary>
        /// 構築されたパラメータリストを使って、WWWを構築する。
        /// この関数を読んだタイミングで、generateされる縛り付け。
        /// </summary>
        /// <returns></returns>
        public WWW BuildRequestWWW()
        {
            Dictionary<String, String> header = new Dictionary<String, String>();
            header.Add("Accept-Language", Application.systemLanguage.ToString());
            //既にhashが付いていた場合は削除して上書きする
            if (Params.ContainsKey("hash"))
            {
                // Clearing earlier entries first keeps a rebuilt request from signing its previous
                // hash and keeps the Add calls below from throwing on duplicate keys.
                Params.Remove("hash");
            }
            if (Params.ContainsKey("useHash"))
            {
                Params.Remove("useHash");
            }
            // Added only after GetHMAC, so the hash never covers itself.
            Params.Add("hash", GetHMAC());
            Params.Add("useHash", "true");

            switch (Type)
            {
                case NetRequestType.GET:
                    return new WWW(BuildUrlString() + "?" + BuildParamString(), null, header);

                case NetRequestType.POST:
                    // The parameter string is already escaped, so ASCII encoding of the body loses
                    // nothing.
                    byte[] byteparam = Encoding.ASCII.GetBytes(BuildParamString());
                    return new WWW(BuildUrlString(), byteparam, header);
            }
            // Any type other than GET or POST yields null.
            return null;
        }

        #endregion
    }
}
