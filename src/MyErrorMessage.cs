/*
 * Shows modal error dialogs for two kinds of failure: numeric result codes from the SDK and
 * application errors named by ApplicationError. ShowSDKErrorMessage and ShowAppErrorMessage map
 * their input to localized text from LocalizeString. They pass it to ShowErrorMessage or
 * ShowErrorMessage2Line, which call MessageBox.Show with an OK button, the error icon and the
 * assembly's product name as caption. IsConnectionError classifies SDK codes without showing
 * anything. All members are static and keep no state.
 */
using System.Windows.Forms;
using WeldaVia.Strings;

namespace WeldaVia
{
    /// <summary>
    /// 画面上のエラーメッセージ表示
    /// </summary>
    class MyErrorMessage
    {
        // エラーメッセージ
        public enum ApplicationError : uint
        {
            /// <summary>
            /// Values start at 0 and rise by one in declaration order, so inserting a member
            /// renumbers every member after it.
            /// </summary>
            kAppError_UnsupportedImage  = 0,
            kAppError_UnsupportedImageAndNoPreview,
            kAppError_EncryptedImageAndNoPreview,
            kAppError_NoImageSelected,
            kAppError_NotPossibleToStart,
            kAppError_NoTargetFile,
            kAppError_InvalidSaveFolder,
            kAppError_InvalidPWLength,
            kAppError_NoDecryptoFuncCard,
            kAppError_NoActivatedOSCard,
            kAppError_ErrorConfirmUserPW,
            kAppError_IncorrectUserPW,
            kAppError_TopCharInvalid,
            kAppError_HasInvalidFileName,
            kAppError_NoCapacityInFolder,
            kAppError_FileNotExist,
            kAppError_NoMemory,
        };

        /// <summary>
        /// SDK内部値からのエラーメッセージ表示
        /// </summary>
        /// <param name="error">SDK内部値</param>
        public static void ShowSDKErrorMessage(uint error)
        {
            // kErr_None returns before the switch, so a success code never reaches default and
            // never shows a dialog.
            if (error == ErrorCode.kErr_None)
            {
                return;
            }
            switch (error)
            {
                // These listed codes share default's body, so they and every code not named
                // anywhere in the switch show the generic unknown-internal-error dialog.
                case 2:
                case 129:
                case 130:
                case 131:
                case 132:
                case 45057:
                case 45058:
                case 45061:
                case 45063:
                case 45065:
                default:                                            // ダイアログを表示する
                    ShowErrorMessage(LocalizeString.String_Err_UnknownInternalError);
                    break;

                // These codes end the switch without any dialog, so no visible message appears for
                // them.
                case 5:
                case 45059:
                case 45060:
                case 45062:
                case 45064:
                case 45066:
                    // ダイアログを表示しない
                    break;

                case ErrorCode.kErr_DeviceInternalError:
                    // カードエラーダイアログを表示する
                    ShowErrorMessage(LocalizeString.String_Err_DeviceInternal);
                    break;

                // A bad-parameter code shows the same device-internal text as
                // kErr_DeviceInternalError.
                case ErrorCode.kErr_DeviceBadParameter:
                    // カードエラーダイアログを表示する
                    ShowErrorMessage(LocalizeString.String_Err_DeviceInternal);
                    break;
                case ErrorCode.kErr_DeviceNotFound:
                    // カードエラーダイアログを表示する
                    ShowErrorMessage(LocalizeString.String_Err_DeviceNotFound);
                    break;

                case ErrorCode.kErr_DeviceNoDisk:
                    // カードエラーダイアログを表示する
                    ShowErrorMessage(LocalizeString.String_Err_DeviceNoDisk);
                    break;

                case ErrorCode.kErr_NoActivatedOSCard:
                    // カードエラーダイアログを表示する
                    ShowErrorMessage(LocalizeString.String_Err_NoActivatedOSCard);
                    break;

                // Unsupported-file and unsupported-card codes get their own messages here and also
                // count as connection errors in IsConnectionError.
                case ErrorCode.kErr_TargetFileNotSupported:
                    // サポートしていないファイルのダイアログを表示する
                    ShowErrorMessage(LocalizeString.String_Err_UnsupportedRW);
                    break;
                    
                case ErrorCode.kErr_UnsupportedCard:
                    // サポートしていないカードのダイアログを表示する
                    ShowErrorMessage(LocalizeString.String_Err_UnsupportedCard);
                    break;

                // A code requiring device-key login shows the user-login message only; no login
                // prompt is opened here.
                case ErrorCode.kErr_NeedToLoginDeviceKey:
                    // ユーザ認証のダイアログを表示する
                    ShowErrorMessage(LocalizeString.String_Err_UserLogin);
                    break;
            }
        }

        /// <summary>
        /// SDK内部値から接続エラーか判定
        /// </summary>
        /// <param name="error">SDK内部値</param>
        /// <returns>接続エラーならtrue</returns>
        public static bool IsConnectionError(uint error)
        {
            // Stays false unless the code is one of the cases below: the literal values 2, 130,
            // 45057 and 45058, plus the named device, disk, unsupported-file and unsupported-card
            // constants. Every other code gives false.
            bool exitFlag = false;
            switch (error)
            {
                case 2:
                case ErrorCode.kErr_DeviceNotFound:
                case 130:
                case ErrorCode.kErr_DeviceInternalError:
                case ErrorCode.kErr_DeviceBadParameter:
                case ErrorCode.kErr_DeviceNoDisk:
                case 45057:
                case 45058:
                case ErrorCode.kErr_TargetFileNotSupported:
                case ErrorCode.kErr_UnsupportedCard:
                    exitFlag = true;
                    break;
                default:
                    break;
            }
            return exitFlag;
        }
        /// <summary>
        /// アプリケーションエラーのダイアログを表示する
        /// </summary>
        /// <param name="id">ダイアログ表示するエラー番号</param>
        public static void ShowAppErrorMessage(ApplicationError id)
        {
            // Each id maps to one localized message. Three ids, NoActivatedOSCard,
            // HasInvalidFileName and NoCapacityInFolder, use ShowErrorMessage2Line to add a second
            // text line.
            switch (id)
            {
                case ApplicationError.kAppError_UnsupportedImageAndNoPreview:
                    ShowErrorMessage(LocalizeString.String_Err_UnsupportedImageAndNoPreview);
                    break;
                    
                case ApplicationError.kAppError_EncryptedImageAndNoPreview:
                    ShowErrorMessage(LocalizeString.String_Err_EncryptedImageAndNoPreview);
                    break;
                    
                case ApplicationError.kAppError_NoImageSelected:
                    ShowErrorMessage(LocalizeString.String_Err_NoImageSelected);
                    break;
                    
                case ApplicationError.kAppError_NotPossibleToStart:
                    ShowErrorMessage(LocalizeString.String_Err_NotPossibleStart);
                    break;

                case ApplicationError.kAppError_NoTargetFile:
                    ShowErrorMessage(LocalizeString.String_Err_NoTargetFile);
                    break;

                case ApplicationError.kAppError_InvalidSaveFolder:
                    ShowErrorMessage(LocalizeString.String_Err_InvalidSaveFolder);
                    break;
                    
                case ApplicationError.kAppError_InvalidPWLength:
                    ShowErrorMessage(LocalizeString.String_Err_InvalidPWLength);
                    break;

                case ApplicationError.kAppError_NoDecryptoFuncCard:
                    ShowErrorMessage(LocalizeString.String_Err_NoDecryptoFuncCard);
                    break;

                case ApplicationError.kAppError_NoActivatedOSCard:
                    ShowErrorMessage2Line(LocalizeString.String_Err_NoActivatedOSCard, LocalizeString.String_Err_NoActivatedOSCardL2);
                    break;

                case ApplicationError.kAppError_ErrorConfirmUserPW:
                    ShowErrorMessage(LocalizeString.String_Err_ErrorConfirmUserPW);
                    break;
                    
                case ApplicationError.kAppError_IncorrectUserPW:
                    ShowErrorMessage(LocalizeString.String_Err_IncorrectUserPW);
                    break;
                    
                case ApplicationError.kAppError_HasInvalidFileName:
                    ShowErrorMessage2Line(LocalizeString.String_Err_HasInvalidFileName, LocalizeString.String_Err_HasInvalidFileName2);
                    break;

                case ApplicationError.kAppError_TopCharInvalid:
                    ShowErrorMessage(LocalizeString.String_Err_TopCharInvalid);
                    break;

                case ApplicationError.kAppError_NoCapacityInFolder:
                    ShowErrorMessage2Line(LocalizeString.String_Err_NoCapacityInFolder, LocalizeString.String_Err_NoCapacityInFolderL2);
                    break;

                case ApplicationError.kAppError_FileNotExist:
                    ShowErrorMessage(LocalizeString.String_Err_FileNotExist);
                    break;

                case ApplicationError.kAppError_NoMemory:
                    ShowErrorMessage(LocalizeString.String_Err_NoMemory);
                    break;

                // Ids with no case, such as kAppError_UnsupportedImage, and uint values outside
                // the enum reach default and show nothing.
                default:
                    break;
            }
        }

        /// <summary>
        /// エラーメッセージの表示
        /// </summary>
        /// <param name="message">エラーメッセージ</param>
        public static void ShowErrorMessage(string message)
        {
            // The caption comes from AssemblyInfo.AssemblyAppName, which reads the assembly's
            // AssemblyProductAttribute on every call; MessageBox.Show blocks until the user
            // presses OK.
            MessageBox.Show(message, AssemblyInfo.AssemblyAppName, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
        /// <summary>
        /// エラーメッセージの表示(改行2行)
        /// </summary>
        /// <param name="message1">エラーメッセージ1</param>
        /// <param name="message2">エラーメッセージ2</param>
        public static void ShowErrorMessage2Line(string message1, string message2)
        {
            // 改行2行
            MessageBox.Show(message1 + "\r\n" + message2, AssemblyInfo.AssemblyAppName, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}
