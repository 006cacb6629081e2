/*
 * Turns an SDK verification failure into localized text naming which part of the image file failed
 * to verify.
 */
using System.Windows.Forms;
using WeldaVia.Strings;

namespace WeldaVia
{
    // 検証結果メッセージ
    class MyVerifyResultMessage
    {
        // 検証エラー文の取得
        public static string VerifyResultStr(EDSDK.EdsSecObjectIDError objIDError)
        {
            // Starts empty; object ids with no case below reach default and leave it unchanged, so
            // the caller gets no text for them.
            string err = "";

            // 検証エラーオブジェクトIDから検証エラー文を取得
            EDSDK.EdsSecObject objectID = (EDSDK.EdsSecObject)objIDError.objectID;
            // objectID is cast to EdsSecObject above so the switch can use the named cases.
            switch (objectID)
            {
                case EDSDK.EdsSecObject.kEdsSecObject_FileFooter:
                    err = LocalizeString.String_VerifyErr_FileFooter;
                    break;
                // The main image and the three thumbnail or embedded-image objects all map to one
                // image message, so the text does not say which of the four failed.
                case EDSDK.EdsSecObject.kEdsSecObject_MainImage:
                case EDSDK.EdsSecObject.kEdsSecObject_DCFThumbnail:
                case EDSDK.EdsSecObject.kEdsSecObject_EmbeddedJPEG:
                case EDSDK.EdsSecObject.kEdsSecObject_RAWThumbnail:
                    err = LocalizeString.String_VerifyErr_Image;
                    break;
                case EDSDK.EdsSecObject.kEdsSecObject_Orientation:
                    err = LocalizeString.String_VerifyErr_Orientation;
                    break;
                case EDSDK.EdsSecObject.kEdsSecObject_UserComment:
                    err = LocalizeString.String_VerifyErr_UserComment;
                    break;
                case EDSDK.EdsSecObject.kEdsSecObject_CheckMark:
                    err = LocalizeString.String_VerifyErr_CheckMark;
                    break;
                case EDSDK.EdsSecObject.kEdsSecObject_WholeProperty:
                    err = LocalizeString.String_VerifyErr_WholeProperty;
                    break;
                default:
                    break;
            }

            return err;
        }
    }
}
