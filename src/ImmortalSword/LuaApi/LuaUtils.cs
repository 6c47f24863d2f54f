using UnityEngine;
using XLua;
using FairyGUI;
using ImmortalSword.Common;
using System.Collections;
using SelmeTix;
using SelmeTix.Time;
using System.IO;
using Native;
using ZXing;

namespace ImmortalSword.LuaApi
{
    [LuaCallCSharp(GenFlag.No)]
    public static class LuaUtils
    {
        public static string AppVersion => Game.AppVersion;

        public static string ResVersion => Game.ResVersion;

        #region Encrypt
        
        private static Md5Encoding _md5;

        private static Md5Encoding Md5 
        {
            get { return _md5 ?? (_md5 = new Md5Encoding(2048)); }
        }
        
        /// <summary>
        /// Md5 utf8 字符串, 返回 小写16进制 编码字符串
        /// </summary>
        public static string Md5Encrypt16(string content)
        {
            return Md5.EncryptBase16(content);
        }
        #endregion Encrypt

        private static Color32[] Encode(string textForEncoding, int width, int height)
        {
            var writer = new BarcodeWriter {
                Format = BarcodeFormat.QR_CODE,
                Options = new ZXing.QrCode.QrCodeEncodingOptions {
                    Height = height,
                    Width = width
                }
            };

            return writer.Write(textForEncoding);
        }

        /// <summary>
        /// 创建二维码图片, 仅做展示使用
        /// </summary>
        /// <param name="url"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <returns></returns>
        public static Sprite CreatQRCode(string url,int width,int height)
        {
            var encoded = Encode(url, width, height);
            var texture = new Texture2D(width, height);
            texture.SetPixels32(encoded);
            texture.Apply();

            return Sprite.Create(texture, new Rect(0.0f, 0.0f, texture.width, texture.height), new Vector2(0, 0));
        }
        
                /// <summary>
        /// 保存分享图片到指定目录并广播通知相册更新
        /// </summary>
        /// <param name="comp"></param>
        public static void SaveShareImage(GComponent comp)
        {
            Timer.SetCoroutine(RuntimeSaveShareImage(comp));
        }

        private static int _requestorId = 2048;

        /// <summary>
        /// 进入绘画模式，等待一帧进行截图，截图后离开绘画模式
        /// </summary>
        /// <param name="comp"></param>
        /// <returns></returns>
        static IEnumerator RuntimeSaveShareImage(GComponent comp)
        {
            var dp = comp.displayObject;
            dp.EnterPaintingMode(_requestorId, null);
            yield return null;
            
            var rt = dp.paintingGraphics.texture.nativeTexture as RenderTexture;
            dp.LeavePaintingMode(_requestorId);
            // Each save takes the next bit, from 2048 up to 2^30, then starts again at 2048.
            _requestorId = _requestorId < 1 << 30 ? _requestorId * 2 : 2048;
             
            var previous = RenderTexture.active;
            RenderTexture.active = rt;
            // 转换图片格式
            var textTexture = new Texture2D(rt.width, rt.height, TextureFormat.RGBA32, false);
            textTexture.ReadPixels(new Rect(0, 0, rt.width, rt.height), 0, 0);
            RenderTexture.active = previous;
            var pngData = textTexture.EncodeToPNG();
            UnityEngine.Object.Destroy(textTexture);
            
            // 保存图片到手机
            var path = Application.persistentDataPath;
#if UNITY_ANDROID && !UNITY_EDITOR
            path = "/storage/emulated/0/DCIM/bigSword";
#endif
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            var filePath = $"{path}/Share.png";
            Debug.Log("Save Share Image Complete ------ FilePath = " + filePath);
            File.WriteAllBytes(filePath, pngData);
            
            // 下面的使用时可选
            
            // 如果生成的路径和文件名是系统已经设定了的标准类型，
            // 及可以直接在MediaStore构建的目录（如果除此之外的目录拷贝文件是不会显示的哦）
            // 就可以不用通知广播了。
            
            NativeApi.RefreshShareToPicture(filePath);

        }

        public static void SendLaunchEvent(int eventId)
        {
            var param = $"?param={{\"MsgID\":11,\"UserID\":0,\"TokenID\":0,\"EventID\":{eventId}}}";
            C_UnityWebRequest.Instance.Get(LuaMacro.ServerUrl + param);
        }

        #region 真实姓名认证相关
        public static bool VerifyIdentifyNumber(string number)
        {
            return System.Text.RegularExpressions.Regex.IsMatch(number, @"(^[1-9]\d{5}(18|19|([23]\d))\d{2}((0[1-9])|(10|11|12))(([0-2][1-9])|10|20|30|31)\d{3}[0-9Xx]$)") ||
                System.Text.RegularExpressions.Regex.IsMatch(number, @"(^[1-9]\d{5}\d{2}((0[1-9])|(10|11|12))(([0-2][1-9])|10|20|30|31)\d{2}[0-9Xx]$)");
        }

        public static bool VerifyNameString(string name)
        {
            return System.Text.RegularExpressions.Regex.IsMatch(name, @"^[\u4e00-\u9fa5]{2,15}$");
        }
        #endregion
    }
}
