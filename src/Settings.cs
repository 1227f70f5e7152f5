/*
 * Holds persisted settings in two plain classes: AppConfig for hotkey, startup, language and
 * lock-timer options, and SecureData for per-group paths, hotkeys and passwords plus license data.
 * Every property starts with a default, so a fresh instance is usable with no further setup.
 */
using System.Collections.Generic;

namespace FileHiderPro
{
    public class AppConfig
    {
        public string EncryptedData { get; set; } = "";
        public uint WakeMods { get; set; } = 0x0007; // 기본 Ctrl+Alt+Shift
        public uint WakeKey { get; set; } = 0x50;    // 기본 P
        public bool LockSystemHidden { get; set; } = true;
        public bool AutoStart { get; set; } = true;
        public string Language { get; set; } = "ko"; // v1.4.0: 기본 언어 한국어
        public int AutoLockMinutes { get; set; } = 5; // 대기 잠금 시간(분)
    }

    public class SecureData
    {
        // 경로 그룹별 보관
        public Dictionary<int, List<string>> Paths { get; set; } = new Dictionary<int, List<string>>();
        /// <summary>
        /// Each of these dictionaries uses the same int group number as Paths, so one group's
        /// paths, hide and show hotkeys and password are found by looking up that key in each.
        /// </summary>
        public Dictionary<int, uint> HideMods { get; set; } = new Dictionary<int, uint>();
        public Dictionary<int, uint> HideKeys { get; set; } = new Dictionary<int, uint>();
        public Dictionary<int, uint> ShowMods { get; set; } = new Dictionary<int, uint>();
        public Dictionary<int, uint> ShowKeys { get; set; } = new Dictionary<int, uint>();
        public Dictionary<int, string> GroupPasswords { get; set; } = new Dictionary<int, string>(); // v1.5.4 개별 락
        public string MainPassword { get; set; } = "";
        public int LicenseTier { get; set; } = 0;

        public string LicenseKey { get; set; } = ""; // v1.5.2: 활성화된 라이선스 키 저장
        public string InstanceId { get; set; } = "";
    }
}
