/*
 * Serializes games and game lists to Base64Url share payloads, turns bare payloads into share
 * URLs, and checks whether a payload needs hosting or fits a QR code at level M.
 */
using System;
using Assets.Scripts.Conf;
using Assets.Scripts.Scenes.SelleRix;

namespace Assets.Scripts.Util.Qr
{
    /// <summary>QR に埋めた share URL を再生・SHARE 画面へ渡す共通入口。</summary>
    public static class QrShareUrlBuilder
    {
        public static string BuildFromGame(
            Game game,
            GameSaveKind kind,
            int[][] stateCells,
            string msg)
        {
            // Only game is checked here; the other arguments go to GameRecordIo.Serialize as
            // given.
            if (game == null) throw new ArgumentNullException(nameof(game));
            return GameRecordIo.Serialize(
                game,
                kind,
                stateCells,
                msg,
                GameShareFormat.Base64Url);
        }

        public static string BuildFromList(GameList list)
        {
            if (list == null) throw new ArgumentNullException(nameof(list));
            return GameRecordIo.SerializeList(list, GameShareFormat.Base64Url);
        }

        public static string EnsurePlayableUrl(string payload)
        {
            // Blank input comes back unchanged; trimmed text starting with http or https is kept,
            // and anything else is wrapped by GameShareCodec.BuildShareUrl.
            if (string.IsNullOrWhiteSpace(payload)) return payload;
            string s = payload.Trim();
            if (s.StartsWith("http://", StringComparison.OrdinalIgnoreCase)
                || s.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                return s;
            return GameShareCodec.BuildShareUrl(s);
        }

        /// <summary>QR に収まらない長文は短縮/log リンク扱い。</summary>
        public static bool NeedsHosting(string sharePayload)
        {
            if (string.IsNullOrEmpty(sharePayload)) return false;
            string s = sharePayload.Trim();
            // Text holding a ?gl=, ?s= or ?short= query never needs hosting, whatever its length;
            // other text needs it only above MaxEmbeddedShareUrlChars characters.
            if (s.IndexOf("?gl=", StringComparison.OrdinalIgnoreCase) >= 0) return false;
            if (s.IndexOf("?s=", StringComparison.OrdinalIgnoreCase) >= 0) return false;
            if (s.IndexOf("?short=", StringComparison.OrdinalIgnoreCase) >= 0) return false;
            return s.Length > GameRecordIo.MaxEmbeddedShareUrlChars;
        }

        public static bool IsWithinQrCapacity(string url)
        {
            if (string.IsNullOrEmpty(url)) return false;
            // Bytes, not characters, are counted, since a non-ASCII character takes several UTF-8
            // bytes.
            int bytes = System.Text.Encoding.UTF8.GetByteCount(url);
            return bytes <= QrCodeEncoder.MaxByteCapacity(QrErrorCorrectionLevel.M);
        }
    }
}
