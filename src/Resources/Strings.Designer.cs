namespace OkraDfu.Resources {
    internal static class Strings {
        /// <summary>按 <see cref="Culture"/>（若未设置则用当前 UI 语言）取资源字符串；键缺失时回退为键名本身。</summary>
        public static global::System.Globalization.CultureInfo Culture { get; set; }

        private static string Get(string key) => Rm.GetString(key, Culture ?? global::System.Globalization.CultureInfo.CurrentUICulture) ?? key;

        /// <summary>用 <c>string.Format</c> 拼接资源字符串（占位符如 {0}、{1}）。</summary>
        public static string Format(string key, params object[] args) => string.Format(Culture ?? global::System.Globalization.CultureInfo.CurrentUICulture, Get(key), args);

        public static string AppTitle {
            get {
                return Get("AppTitle");
            }
        }
        
        public static string AppSubtitle {
            get {
                return Get("AppSubtitle");
            }
        }
        
        public static string AppAlreadyRunning {
            get {
                return Get("AppAlreadyRunning");
            }
        }
        
        public static string Unknown {
            get {
                return Get("Unknown");
            }
        }
        
        public static string SettingsTitle {
            get {
                return Get("SettingsTitle");
            }
        }
        
        public static string Close {
            get {
                return Get("Close");
            }
        }
        
        public static string SettingsDriverSection {
            get {
                return Get("SettingsDriverSection");
            }
        }
        
        public static string SettingsInstallDriverTitle {
            get {
                return Get("SettingsInstallDriverTitle");
            }
        }
        
        public static string SettingsInstallDriverDesc {
            get {
                return Get("SettingsInstallDriverDesc");
            }
        }
        
        public static string InstallButton {
            get {
                return Get("InstallButton");
            }
        }
        
        public static string SettingsUninstallDriverTitle {
            get {
                return Get("SettingsUninstallDriverTitle");
            }
        }
        
        public static string SettingsUninstallDriverDesc {
            get {
                return Get("SettingsUninstallDriverDesc");
            }
        }
        
        public static string UninstallButton {
            get {
                return Get("UninstallButton");
            }
        }
        
        public static string SettingsAboutSection {
            get {
                return Get("SettingsAboutSection");
            }
        }

        public static string CurrentFirmwareLabel {
            get {
                return Get("CurrentFirmwareLabel");
            }
        }

        public static string DriverNeededHeadline {
            get { return Get("DriverNeededHeadline"); }
        }

        public static string DriverNeededDescBefore {
            get { return Get("DriverNeededDescBefore"); }
        }

        public static string DriverNeededLink {
            get { return Get("DriverNeededLink"); }
        }

        public static string DriverNeededDescAfter {
            get { return Get("DriverNeededDescAfter"); }
        }

        public static string DriverNeededHint {
            get { return Get("DriverNeededHint"); }
        }

        public static string UpdateAvailableHeadline {
            get { return Get("UpdateAvailableHeadline"); }
        }

        public static string UpdateAvailableHint {
            get { return Get("UpdateAvailableHint"); }
        }

        public static string StepDownload {
            get { return Get("StepDownload"); }
        }

        public static string StepEnterDfu {
            get { return Get("StepEnterDfu"); }
        }

        public static string StepInstall {
            get { return Get("StepInstall"); }
        }

        public static string StepReboot {
            get { return Get("StepReboot"); }
        }

        public static string UpdateInProgressWarning {
            get { return Get("UpdateInProgressWarning"); }
        }

        public static string UpToDateHeadline {
            get { return Get("UpToDateHeadline"); }
        }

        public static string UpToDateMessageFormat {
            get { return Get("UpToDateMessageFormat"); }
        }

        public static string AdvancedSectionTitle {
            get { return Get("AdvancedSectionTitle"); }
        }

        public static string AdvancedSectionDesc {
            get { return Get("AdvancedSectionDesc"); }
        }

        public static string LocalFirmwareSection {
            get { return Get("LocalFirmwareSection"); }
        }

        public static string LocalFirmwareNone {
            get { return Get("LocalFirmwareNone"); }
        }

        public static string LocalFirmwarePick {
            get { return Get("LocalFirmwarePick"); }
        }

        public static string LocalFirmwareStart {
            get { return Get("LocalFirmwareStart"); }
        }

        public static string LogSectionTitle {
            get { return Get("LogSectionTitle"); }
        }

        public static string ClearLog {
            get { return Get("ClearLog"); }
        }

        public static string CopyLog {
            get { return Get("CopyLog"); }
        }

        public static string LogFolder {
            get { return Get("LogFolder"); }
        }

        public static string DeviceKindPrefix {
            get { return Get("DeviceKindPrefix"); }
        }

        public static string BtnWaitingDevice {
            get { return Get("BtnWaitingDevice"); }
        }

        public static string BtnGrantPermission {
            get { return Get("BtnGrantPermission"); }
        }

        public static string BtnInstallDriver {
            get { return Get("BtnInstallDriver"); }
        }

        public static string BtnInstallingDriver {
            get { return Get("BtnInstallingDriver"); }
        }

        public static string BtnCheckUpdate {
            get { return Get("BtnCheckUpdate"); }
        }

        public static string BtnChecking {
            get { return Get("BtnChecking"); }
        }

        public static string BtnUpdateToVersion {
            get { return Get("BtnUpdateToVersion"); }
        }

        public static string BtnUpdating {
            get { return Get("BtnUpdating"); }
        }

        public static string BtnDone {
            get { return Get("BtnDone"); }
        }

        public static string BtnRetry {
            get { return Get("BtnRetry"); }
        }

        public static string BtnDfuRecovery {
            get { return Get("BtnDfuRecovery"); }
        }

        public static string StatusInsertDeviceHeadline {
            get { return Get("StatusInsertDeviceHeadline"); }
        }

        public static string StatusInsertDeviceSubline {
            get { return Get("StatusInsertDeviceSubline"); }
        }

        public static string StatusPermissionHeadline {
            get { return Get("StatusPermissionHeadline"); }
        }

        public static string StatusPermissionSubline {
            get { return Get("StatusPermissionSubline"); }
        }

        public static string StatusDriverNeededHeadline {
            get { return Get("StatusDriverNeededHeadline"); }
        }

        public static string StatusDriverNeededSubline {
            get { return Get("StatusDriverNeededSubline"); }
        }

        public static string StatusDriverInstallingHeadline {
            get { return Get("StatusDriverInstallingHeadline"); }
        }

        public static string StatusDriverInstallingSubline {
            get { return Get("StatusDriverInstallingSubline"); }
        }

        public static string StatusReadyHeadline {
            get { return Get("StatusReadyHeadline"); }
        }

        public static string StatusReadySubline {
            get { return Get("StatusReadySubline"); }
        }

        public static string StatusCheckingHeadline {
            get { return Get("StatusCheckingHeadline"); }
        }

        public static string StatusCheckingSubline {
            get { return Get("StatusCheckingSubline"); }
        }

        public static string StatusUpToDateHeadline {
            get { return Get("StatusUpToDateHeadline"); }
        }

        public static string StatusUpToDateSubline {
            get { return Get("StatusUpToDateSubline"); }
        }

        public static string StatusUpdateAvailableHeadline {
            get { return Get("StatusUpdateAvailableHeadline"); }
        }

        public static string StatusUpdateAvailableSubline {
            get { return Get("StatusUpdateAvailableSubline"); }
        }

        public static string StatusUpdatingHeadline {
            get { return Get("StatusUpdatingHeadline"); }
        }

        public static string StatusUpdatingSubline {
            get { return Get("StatusUpdatingSubline"); }
        }

        public static string StatusDoneHeadline {
            get { return Get("StatusDoneHeadline"); }
        }

        public static string StatusDoneSubline {
            get { return Get("StatusDoneSubline"); }
        }

        public static string StatusErrorHeadline {
            get { return Get("StatusErrorHeadline"); }
        }

        public static string StatusErrorSubline {
            get { return Get("StatusErrorSubline"); }
        }

        public static string StatusDfuRecoveryHeadline {
            get { return Get("StatusDfuRecoveryHeadline"); }
        }

        public static string StatusDfuRecoverySubline {
            get { return Get("StatusDfuRecoverySubline"); }
        }

        public static string ProgressEraseLabel {
            get { return Get("ProgressEraseLabel"); }
        }

        public static string ProgressEraseDetail {
            get { return Get("ProgressEraseDetail"); }
        }

        public static string ProgressWriteLabel {
            get { return Get("ProgressWriteLabel"); }
        }

        public static string ProgressWriteDetail {
            get { return Get("ProgressWriteDetail"); }
        }

        public static string ProgressVerifyLabel {
            get { return Get("ProgressVerifyLabel");
            }
        }

        public static string ProgressVerifyDetail {
            get { return Get("ProgressVerifyDetail"); }
        }

        public static string ProgressInstallLabel {
            get { return Get("ProgressInstallLabel"); }
        }

        public static string ProgressGenericDetail {
            get { return Get("ProgressGenericDetail"); }
        }

        public static string ProgressDownloadLabel {
            get { return Get("ProgressDownloadLabel"); }
        }

        public static string ProgressDownloadDetail {
            get { return Get("ProgressDownloadDetail"); }
        }

        public static string ProgressDownloadLatestDetail {
            get { return Get("ProgressDownloadLatestDetail"); }
        }

        public static string ProgressDownloadKbDetail {
            get { return Get("ProgressDownloadKbDetail"); }
        }

        public static string ProgressFirmwareReadyLabel {
            get { return Get("ProgressFirmwareReadyLabel"); }
        }

        public static string ProgressUsingCachedFirmware {
            get { return Get("ProgressUsingCachedFirmware"); }
        }

        public static string ProgressEnterDfuLabel {
            get { return Get("ProgressEnterDfuLabel"); }
        }

        public static string ProgressEnterDfuDetail {
            get { return Get("ProgressEnterDfuDetail"); }
        }

        public static string ProgressInstallPreparing {
            get { return Get("ProgressInstallPreparing"); }
        }

        public static string ProgressRebootLabel {
            get { return Get("ProgressRebootLabel"); }
        }

        public static string ProgressRebootDetail {
            get { return Get("ProgressRebootDetail"); }
        }

        public static string ProgressInstallingDriverLabel {
            get { return Get("ProgressInstallingDriverLabel"); }
        }

        public static string ProgressInstallingDfuDriverLabel {
            get { return Get("ProgressInstallingDfuDriverLabel"); }
        }

        public static string ProgressUacPromptDetail {
            get { return Get("ProgressUacPromptDetail"); }
        }

        public static string ProgressDriverInstallSuccessLabel {
            get { return Get("ProgressDriverInstallSuccessLabel"); }
        }

        public static string ProgressDriverInstallSuccessDetail {
            get { return Get("ProgressDriverInstallSuccessDetail"); }
        }

        public static string ProgressDeviceBackVerifying {
            get { return Get("ProgressDeviceBackVerifying"); }
        }

        public static string ResultUpdateDoneTitle {
            get { return Get("ResultUpdateDoneTitle"); }
        }

        public static string ResultUpdateDoneMessage {
            get { return Get("ResultUpdateDoneMessage"); }
        }

        public static string ResultUpdateDoneRecoverHint {
            get { return Get("ResultUpdateDoneRecoverHint"); }
        }

        public static string ResultUpdateFailedTitle {
            get { return Get("ResultUpdateFailedTitle"); }
        }

        public static string ResultUpdateFailedMessage {
            get { return Get("ResultUpdateFailedMessage"); }
        }

        public static string ResultBootFailedMessage {
            get { return Get("ResultBootFailedMessage"); }
        }

        public static string ResultReadVersionFailedTitle {
            get { return Get("ResultReadVersionFailedTitle"); }
        }

        public static string ResultReadVersionFailedMessage {
            get { return Get("ResultReadVersionFailedMessage"); }
        }

        public static string ResultCheckUpdateFailedTitle {
            get { return Get("ResultCheckUpdateFailedTitle"); }
        }

        public static string ResultCheckUpdateFailedMessage {
            get { return Get("ResultCheckUpdateFailedMessage"); }
        }

        public static string ResultRecoverFailedTitle {
            get { return Get("ResultRecoverFailedTitle"); }
        }

        public static string ResultRecoverFailedMessage {
            get { return Get("ResultRecoverFailedMessage"); }
        }

        public static string DialogConfirmUpdateTitle {
            get { return Get("DialogConfirmUpdateTitle"); }
        }

        public static string DialogConfirmUpdateBody {
            get { return Get("DialogConfirmUpdateBody"); }
        }

        public static string DialogInstallDriverTitle {
            get { return Get("DialogInstallDriverTitle"); }
        }

        public static string DialogInstallDriverBody {
            get { return Get("DialogInstallDriverBody"); }
        }

        public static string DialogZadigTitle {
            get { return Get("DialogZadigTitle"); }
        }

        public static string DialogZadigBody {
            get { return Get("DialogZadigBody"); }
        }

        public static string DialogDriverInstallFailedTitle {
            get { return Get("DialogDriverInstallFailedTitle"); }
        }

        public static string DialogConfirmUninstallTitle {
            get { return Get("DialogConfirmUninstallTitle"); }
        }

        public static string DialogConfirmUninstallBody {
            get { return Get("DialogConfirmUninstallBody"); }
        }

        public static string DialogPickFirmwareTitle {
            get { return Get("DialogPickFirmwareTitle"); }
        }

        public static string DialogPickFirmwareFilter {
            get { return Get("DialogPickFirmwareFilter"); }
        }

        public static string DialogDfuModeDetectedTitle {
            get { return Get("DialogDfuModeDetectedTitle"); }
        }

        public static string DialogRecoverWithCacheBody {
            get { return Get("DialogRecoverWithCacheBody"); }
        }

        public static string DialogRecoverByDownloadBody {
            get { return Get("DialogRecoverByDownloadBody"); }
        }

        public static string GrowlLogEmpty {
            get { return Get("GrowlLogEmpty"); }
        }

        public static string GrowlLogCopied {
            get { return Get("GrowlLogCopied"); }
        }

        public static string GrowlCopyFailed {
            get { return Get("GrowlCopyFailed"); }
        }

        public static string GrowlOpenFailed {
            get { return Get("GrowlOpenFailed"); }
        }

        public static string GrowlDriverUninstalled {
            get { return Get("GrowlDriverUninstalled"); }
        }

        public static string GrowlUninstallFailed {
            get { return Get("GrowlUninstallFailed"); }
        }

        public static string GrowlInstallInProgress {
            get { return Get("GrowlInstallInProgress"); }
        }

        public static string GrowlDriverInstallerMissing {
            get { return Get("GrowlDriverInstallerMissing"); }
        }

        public static string GrowlDriverInstallSuccess {
            get { return Get("GrowlDriverInstallSuccess"); }
        }

        public static string GrowlInstallFailed {
            get { return Get("GrowlInstallFailed"); }
        }

        public static string GrowlFirmwareInvalid {
            get { return Get("GrowlFirmwareInvalid"); }
        }

        public static string GrowlPickFirmwareFirst {
            get { return Get("GrowlPickFirmwareFirst"); }
        }

        public static string GrowlConnectFirst {
            get { return Get("GrowlConnectFirst"); }
        }

        public static string GrowlAppException {
            get { return Get("GrowlAppException");
            }
        }

        public static string GrowlDebugModeEnabled {
            get { return Get("GrowlDebugModeEnabled"); }
        }

        public static string GrowlDriverOpDuringUpdate {
            get { return Get("GrowlDriverOpDuringUpdate"); }
        }

        public static string LogDeviceKind {
            get { return Get("LogDeviceKind"); }
        }

        public static string LogInstallingWinUsb {
            get { return Get("LogInstallingWinUsb"); }
        }

        public static string LogDriverInstallSuccessWaiting {
            get { return Get("LogDriverInstallSuccessWaiting"); }
        }

        public static string LogDriverInstallFailed {
            get { return Get("LogDriverInstallFailed"); }
        }

        public static string LogUacCancelledUpdate {
            get { return Get("LogUacCancelledUpdate"); }
        }

        public static string LogDriverInstallException {
            get { return Get("LogDriverInstallException"); }
        }

        public static string LogDriverInstallAttempted {
            get { return Get("LogDriverInstallAttempted"); }
        }

        public static string LogDfuNeedDriverAutoInstall {
            get { return Get("LogDfuNeedDriverAutoInstall"); }
        }

        public static string LogDfuNeedDriver {
            get { return Get("LogDfuNeedDriver"); }
        }

        public static string LogDriverInstallerMissingZadig {
            get { return Get("LogDriverInstallerMissingZadig"); }
        }

        public static string LogDriverInstallerMissing {
            get { return Get("LogDriverInstallerMissing"); }
        }

        public static string LogDownloadingFirmware {
            get { return Get("LogDownloadingFirmware"); }
        }

        public static string LogDownloadComplete {
            get { return Get("LogDownloadComplete"); }
        }

        public static string LogUsingLocalFirmware {
            get { return Get("LogUsingLocalFirmware"); }
        }

        public static string LogEnterDfu {
            get { return Get("LogEnterDfu"); }
        }

        public static string LogEnterDfuRetry {
            get { return Get("LogEnterDfuRetry"); }
        }

        public static string LogEnterDfuSendFailed {
            get { return Get("LogEnterDfuSendFailed"); }
        }

        public static string LogWaitDfuReconnect {
            get { return Get("LogWaitDfuReconnect"); }
        }

        public static string LogDfuReady {
            get { return Get("LogDfuReady"); }
        }

        public static string LogProgrammingFirmware {
            get { return Get("LogProgrammingFirmware"); }
        }

        public static string LogProgrammingDone {
            get { return Get("LogProgrammingDone"); }
        }

        public static string LogLeaveDfu {
            get { return Get("LogLeaveDfu"); }
        }

        public static string LogDeviceBack {
            get { return Get("LogDeviceBack"); }
        }

        public static string LogReadVersionFailedShort {
            get { return Get("LogReadVersionFailedShort"); }
        }

        public static string LogDeviceNotRecovered {
            get { return Get("LogDeviceNotRecovered"); }
        }

        public static string LogDeviceBackInDfu {
            get { return Get("LogDeviceBackInDfu"); }
        }

        public static string LogFatalException {
            get { return Get("LogFatalException");
            }
        }

        public static string LogCheckUpdateWithVersion {
            get { return Get("LogCheckUpdateWithVersion"); }
        }

        public static string LogCheckUpdateReadingVersion {
            get { return Get("LogCheckUpdateReadingVersion"); }
        }

        public static string LogReadVersionFailedReinsert {
            get { return Get("LogReadVersionFailedReinsert"); }
        }

        public static string LogNewVersionFound {
            get { return Get("LogNewVersionFound"); }
        }

        public static string LogUpToDate {
            get { return Get("LogUpToDate"); }
        }

        public static string LogFirmwareVersion {
            get { return Get("LogFirmwareVersion"); }
        }

        public static string LogAutoReadVersionFailed {
            get { return Get("LogAutoReadVersionFailed"); }
        }

        public static string LogReadVersionException {
            get { return Get("LogReadVersionException"); }
        }

        public static string LogReadVersionRetry {
            get { return Get("LogReadVersionRetry"); }
        }

        public static string LogDeviceDisconnectedDuringVersionRead {
            get { return Get("LogDeviceDisconnectedDuringVersionRead"); }
        }

        public static string LogDfuAttachDuringFlow {
            get { return Get("LogDfuAttachDuringFlow"); }
        }

        public static string LogDetachDuringReconnectWait {
            get { return Get("LogDetachDuringReconnectWait"); }
        }

        public static string LogReconnectAbsent {
            get { return Get("LogReconnectAbsent"); }
        }

        public static string LogWaitingDeviceReturn {
            get { return Get("LogWaitingDeviceReturn"); }
        }

        public static string LogEnterDfuMissedReturn {
            get { return Get("LogEnterDfuMissedReturn"); }
        }

        public static string LogDeviceDetachedConfirmed {
            get { return Get("LogDeviceDetachedConfirmed"); }
        }

        public static string LogFirmwareMd5Mismatch {
            get { return Get("LogFirmwareMd5Mismatch"); }
        }

        public static string LogFirmwareSizeMismatch {
            get { return Get("LogFirmwareSizeMismatch"); }
        }

        public static string LogCdcReadingProductType {
            get { return Get("LogCdcReadingProductType"); }
        }

        public static string LogCdcProductType {
            get { return Get("LogCdcProductType"); }
        }

        public static string LogCdcProductTypeEmpty {
            get { return Get("LogCdcProductTypeEmpty"); }
        }

        public static string LogCdcError {
            get { return Get("LogCdcError"); }
        }

        public static string LogHidModel {
            get { return Get("LogHidModel"); }
        }

        public static string LogHidModelFailed {
            get { return Get("LogHidModelFailed"); }
        }

        public static string LogHidModelException {
            get { return Get("LogHidModelException"); }
        }

        public static string LogBootloader {
            get { return Get("LogBootloader"); }
        }

        public static string LogUninstallingWinUsb {
            get { return Get("LogUninstallingWinUsb"); }
        }

        public static string LogUninstallSuccess {
            get { return Get("LogUninstallSuccess"); }
        }

        public static string LogUninstallFailed {
            get { return Get("LogUninstallFailed"); }
        }

        public static string LogUninstallException {
            get { return Get("LogUninstallException"); }
        }

        public static string LogUacCancelled {
            get { return Get("LogUacCancelled"); }
        }

        public static string LogLocalFirmwareLoaded {
            get => Get("LogLocalFirmwareLoaded"); }

        public static string LogLocalFirmwareLoadFailed {
            get { return Get("LogLocalFirmwareLoadFailed"); }
        }

        public static string LogRecoverWithCache {
            get { return Get("LogRecoverWithCache"); }
        }

        public static string LogRecoverException {
            get { return Get("LogRecoverException"); }
        }

        public static string LogRecoverByDownload {
            get { return Get("LogRecoverByDownload"); }
        }

        public static string LogRecoverDownloadException {
            get { return Get("LogRecoverDownloadException"); }
        }

        public static string LogDfuModeDetected {
            get { return Get("LogDfuModeDetected"); }
        }

        public static string LogCachedFirmwareLoaded {
            get { return Get("LogCachedFirmwareLoaded"); }
        }

        public static string LogFirmwareCacheSaved {
            get { return Get("LogFirmwareCacheSaved"); }
        }

        public static string LogFirmwareCacheExpired {
            get { return Get("LogFirmwareCacheExpired"); }
        }

        public static string LogFirmwareCacheMissing {
            get { return Get("LogFirmwareCacheMissing"); }
        }

        public static string ErrFirmwareInfoMissing {
            get { return Get("ErrFirmwareInfoMissing"); }
        }

        public static string ErrEnterDfuFailed {
            get { return Get("ErrEnterDfuFailed"); }
        }

        public static string ErrNoNetwork {
            get { return Get("ErrNoNetwork"); }
        }

        public static string ErrConnectFailed {
            get { return Get("ErrConnectFailed"); }
        }

        public static string ErrTimeout {
            get { return Get("ErrTimeout"); }
        }

        public static string ErrServer {
            get { return Get("ErrServer"); }
        }

        public static string ErrUsbDisconnected {
            get { return Get("ErrUsbDisconnected"); }
        }

        public static string ErrReadProtectionRemoved {
            get { return Get("ErrReadProtectionRemoved"); }
        }

        public static string DrvErrCannotStartUninstall {
            get { return Get("DrvErrCannotStartUninstall"); }
        }

        public static string DrvUninstallSuccess {
            get { return Get("DrvUninstallSuccess"); }
        }

        public static string DrvUninstallNotFound {
            get { return Get("DrvUninstallNotFound"); }
        }

        public static string DrvUninstallScriptError {
            get { return Get("DrvUninstallScriptError"); }
        }

        public static string DrvUacCancelled {
            get { return Get("DrvUacCancelled"); }
        }

        public static string DrvUninstallFailed {
            get { return Get("DrvUninstallFailed"); }
        }

        public static string DrvErrCannotStartInstall {
            get { return Get("DrvErrCannotStartInstall"); }
        }

        public static string DrvInstallSuccess {
            get { return Get("DrvInstallSuccess"); }
        }

        public static string DrvInstallExitCode {
            get { return Get("DrvInstallExitCode"); }
        }

        public static string DrvInstallNoConfirm {
            get { return Get("DrvInstallNoConfirm"); }
        }

        public static string DrvInstallScriptError {
            get { return Get("DrvInstallScriptError"); }
        }

        public static string DrvInstallFailed {
            get { return Get("DrvInstallFailed"); }
        }

        private static readonly global::System.Resources.ResourceManager Rm = new global::System.Resources.ResourceManager("OkraDfu.Resources.Strings", typeof(Strings).Assembly);
    }
}
