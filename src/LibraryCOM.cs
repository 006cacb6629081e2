using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using EDSDK;

namespace WeldaVia
{
    /// <summary>
    /// Thin wrappers over the image SDK. Each call returns the SDK error code and never lets an
    /// exception escape; if the call throws, the result stays 2 and outputs are zeroed or
    /// defaulted.
    /// </summary>
    internal class LibraryCom
    {
        #region Constant members

        /// <summary>
        /// Target flags for DirectPropertyID; each occupies the high bits so it cannot collide with
        /// IFD or tag values.
        /// </summary>
        private const uint kFindExifIFD = 0x20000000;
        private const uint kFindExifIFDPointer = 0x30000000;
        private const uint kFindMakerNote = 0x40000000;

        #endregion

        #region Creation and destruction

        /// <summary>
        /// Builds the ID used to read a tag directly from a given area of the image file.
        /// </summary>
        private static uint DirectPropertyID(uint target, uint ifd, uint tag)
        {
            // Packs a property ID from three parts: target flag in the top bits, IFD number
            // shifted into bits 16 and up, tag in the low 16 bits. Example: target 0x40000000, ifd
            // 0, tag 0x4021 gives 0x40004021. The tag is not masked, so a tag above 0xFFFF would
            // spill into the IFD bits.
            return target | (ifd << 16) | (tag);
        }

        #endregion

        #region Function

        /// <summary>
        /// method of library intialization
        /// </summary>
        /// <returns>return value of the processing result of initialization</returns>
        public static uint InitializeLibrary()
        {
            // Starts at 2 so a thrown exception is reported as a failure code rather than as
            // success.
            uint errorCode = 2;
            try
            {
                errorCode = EDSDKOriginal.EdsInitializeSDK();
                if(EdsError.EDS_ERR_OK == errorCode)
                {
                    // The secure layer is initialized only after the base SDK succeeds, because it
                    // sits on top of it.
                    errorCode = EDSDK.EDSDK.EdsSecInitialize();
                }
            }
            catch (Exception)
            {
                // An exception here means the SDK could not load, so the user is told the
                // application cannot start; the code returned is 2, even after a first call
                // that succeeded.
                errorCode = 2;
                WeldaVia.MyErrorMessage.ShowAppErrorMessage(MyErrorMessage.ApplicationError.kAppError_NotPossibleToStart);
            }
            return errorCode;
        }

        /// <summary>
        /// method of library termination
        /// </summary>
        public static uint TerminateLibrary()
        {
            uint errorCode = 2;
            try
            {
                // Shutdown runs in reverse order of startup: secure layer first, then the base
                // SDK. If the secure layer fails, the base SDK is left running.
                errorCode = EDSDK.EDSDK.EdsSecTerminate();
                if(EdsError.EDS_ERR_OK == errorCode)
                {
                    errorCode = EDSDKOriginal.EdsTerminateSDK();
                }
            }
            catch (Exception)
            {
                errorCode = 2;
            }
            return errorCode;
        }

        /// <summary>
        /// method of checking file existence
        /// </summary>
        /// <param name="inFileName">target file name</param>
        /// <returns>if it exist return True</returns>
        public static bool CheckFileExist(string inFileName)
        {
            bool isFileExist = true;
            IntPtr srcStream = IntPtr.Zero;
            // Existence is tested by opening the file through the SDK for reading, so any failure
            // to open, not only a missing file, yields false.
            uint errorCode = EdsCreateFileStream(inFileName, EDSDKOriginal.EdsFileCreateDisposition.OpenExisting, EDSDKOriginal.EdsAccess.Read, out srcStream);
            if ((EdsError.EDS_ERR_OK != errorCode) || (IntPtr.Zero == srcStream))
            {
                isFileExist = false;
            }
            // A stream returned alongside an error code is still released, so no handle leaks on
            // either path.
            if (IntPtr.Zero != srcStream)
            {
                EdsRelease(srcStream);
            }
            return isFileExist;
        }

        /// <summary>
        /// method of creation file stream
        /// </summary>
        /// <param name="inFileName">target file name</param>
        /// <param name="inCreateDisposition">file access division</param>
        /// <param name="inDesiredAccess">file access limits</param>
        /// <param name="outStream">stream pointer for returned</param>
        /// <returns>result of API performance</returns>
        public static uint EdsCreateFileStream(string inFileName, EDSDKOriginal.EdsFileCreateDisposition inCreateDisposition, EDSDKOriginal.EdsAccess inDesiredAccess, out IntPtr outStream)
        {
            uint errorCode = 2;
            try
            {
                errorCode = EDSDKOriginal.EdsCreateFileStream(inFileName, inCreateDisposition, inDesiredAccess, out outStream);
            }
            catch (Exception)
            {
                // An out parameter must be assigned on every path, so the stream is cleared when
                // the SDK call throws.
                outStream = IntPtr.Zero;
            }
            return errorCode;
        }

        /// <summary>
        /// method of acquiring data saving pointer
        /// </summary>
        /// <param name="inStreamRef">stream pointer of the target</param>
        /// <param name="outPointer">data saving pointer for returned</param>
        /// <returns>result of API performance</returns>
        public static uint EdsGetPointer(IntPtr inStreamRef, out IntPtr outPointer)
        {
            uint errorCode = 2;
            try
            {
                errorCode = EDSDKOriginal.EdsGetPointer(inStreamRef, out outPointer);
            }
            catch (Exception)
            {
                outPointer = IntPtr.Zero;
            }
            return errorCode;
        }

        /// <summary>
        /// method of creation memory stream
        /// </summary>
        /// <param name="inBufferSize">file size</param>
        /// <param name="outStream">stream pointer for returned</param>
        /// <returns>result of API performance</returns>
        public static uint EdsCreateMemoryStream(uint inBufferSize, out IntPtr outStream)
        {
            uint errorCode = 2;
            try
            {
                errorCode = EDSDKOriginal.EdsCreateMemoryStream(inBufferSize, out outStream);
            }
            catch (Exception)
            {
                outStream = IntPtr.Zero;
            }
            return errorCode;
        }

        /// <summary>
        /// method of writing in data
        /// </summary>
        /// <param name="inRef">stream or image reference</param>
        /// <param name="inWriteSize">size for writing</param>
        /// <param name="inBuffer">data for writing</param>
        /// <param name="outWrittenSize">size of written data</param>
        /// <returns>result of API performance</returns>
        public static uint EdsWrite(IntPtr inRef, uint inWriteSize, IntPtr inBuffer, out uint outWrittenSize)
        {
            // Set before the call so the out value is defined even if the SDK throws.
            outWrittenSize = 0;
            uint errorCode = 2;
            try
            {
                errorCode = EDSDKOriginal.EdsWrite(inRef, inWriteSize, inBuffer, out outWrittenSize);
            }
            catch (Exception)
            {
            }
            return errorCode;
        }

        /// <summary>
        /// method of transcribing
        /// </summary>
        /// <param name="inRef">stream or image reference</param>
        /// <param name="inWriteSize">size for writing</param>
        /// <param name="outRef">stream or image reference</param>
        /// <returns>result of API performance</returns>
        public static uint EdsCopyData(IntPtr inRef, uint inWriteSize, IntPtr outRef)
        {
            uint errorCode = 2;
            try
            {
                errorCode = EDSDKOriginal.EdsCopyData(inRef, inWriteSize, outRef);
            }
            catch (Exception)
            {
            }
            return errorCode;
        }

        /// <summary>
        /// method of acquiring data size
        /// </summary>
        /// <param name="inRef">stream or image reference</param>
        /// <param name="outLength">size of data</param>
        /// <returns>result of API performance</returns>
        public static uint EdsGetLength(IntPtr inRef, out uint outLength)
        {
            outLength = 0;
            uint errorCode = 2;
            try
            {
                errorCode = EDSDKOriginal.EdsGetLength(inRef, out outLength);
            }
            catch (Exception)
            {
            }
            return errorCode;
        }

        /// <summary>
        /// method of acquiring data seek
        /// </summary>
        /// <param name="inRef">stream or image reference</param>
        /// <param name="inSeekOffset">differential offset size</param>
        /// <param name="inSeekOrigin">start position</param>
        /// <returns>result of API performance</returns>
        public static uint EdsSeek(IntPtr inRef, Int32 inSeekOffset, EDSDKOriginal.EdsSeekOrigin inSeekOrigin)
        {
            uint errorCode = 2;
            try
            {
                errorCode = EDSDKOriginal.EdsSeek(inRef, inSeekOffset, inSeekOrigin);
            }
            catch (Exception)
            {
            }
            return errorCode;
        }

        /// <summary>
        /// method of increasing reference number
        /// </summary>
        /// <param name="inRef">stream or image reference</param>
        /// <returns>result of API performance</returns>
        public static uint EdsRetain(IntPtr inRef)
        {
            uint errorCode = 2;
            try
            {
                errorCode = EDSDKOriginal.EdsRetain(inRef);
            }
            catch (Exception)
            {
            }
            return errorCode;
        }

        /// <summary>
        /// method of decreasing reference number
        /// </summary>
        /// <param name="inRef">stream or image reference</param>
        /// <returns>result of API performance</returns>
        public static uint EdsRelease(IntPtr inRef)
        {
            uint errorCode = 2;
            try
            {
                errorCode = EDSDKOriginal.EdsRelease(inRef);
            }
            catch (Exception)
            {
            }
            return errorCode;
        }

        /// <summary>
        /// method of creation image reference
        /// </summary>
        /// <param name="inStreamRef">stream pointer of the target</param>
        /// <param name="outImageRef">image reference for returned</param>
        /// <returns>result of API performance</returns>
        public static uint EdsCreateImageRef(IntPtr inStreamRef, out IntPtr outImageRef)
        {
            uint errorCode = 2;
            try
            {
                errorCode = EDSDKOriginal.EdsCreateImageRef(inStreamRef, out outImageRef);
            }
            catch (Exception)
            {
                outImageRef = IntPtr.Zero;
            }
            return errorCode;
        }

        /// <summary>
        /// method of acquiring image information of requested from image reference
        /// </summary>
        /// <param name="inImageRef">image reference of the target</param>
        /// <param name="inImageSource">types of image</param>
        /// <param name="outImageInfo">image information for returned</param>
        /// <returns>result of API performance</returns>
        public static uint EdsGetImageInfo(IntPtr inImageRef, EDSDKOriginal.EdsImageSource inImageSource, out EDSDKOriginal.EdsImageInfo outImageInfo)
        {
            uint errorCode = 2;
            try
            {
                errorCode = EDSDKOriginal.EdsGetImageInfo(inImageRef, inImageSource, out outImageInfo);
            }
            catch (Exception)
            {
                outImageInfo = new EDSDKOriginal.EdsImageInfo();
            }
            return errorCode;
        }

        /// <summary>
        /// method of acquiring image from image reference
        /// </summary>
        /// <param name="inImageRef">image reference of the target</param>
        /// <param name="inImageSource">types of image</param>
        /// <param name="inImageType">type of acquire image</param>
        /// <param name="inSrcRect">acquire resolution</param>
        /// <param name="inDstSize">file size for returned</param>
        /// <param name="outStreamRef">stream for returned</param>
        /// <returns>result of API performance</returns>
        public static uint EdsGetImage(IntPtr inImageRef, EDSDKOriginal.EdsImageSource inImageSource, EDSDKOriginal.EdsTargetImageType inImageType, EDSDKOriginal.EdsRect inSrcRect, EDSDKOriginal.EdsSize inDstSize, IntPtr outStreamRef)
        {
            uint errorCode = 2;
            try
            {
                errorCode = EDSDKOriginal.EdsGetImage(inImageRef, inImageSource, inImageType, inSrcRect, inDstSize, outStreamRef);
            }
            catch (Exception)
            {
            }
            return errorCode;
        }

        /// <summary>
        /// method of acquiring multiple exposure from image reference
        /// </summary>
        /// <param name="imageRef">image file reference pointer</param>
        /// <param name="outData">multiple exposure setting</param>
        /// <returns>result of API performance</returns>
        public static uint GetMultipleExposure(IntPtr imageRef, ref EdsSecMultipleExposure outData)
        {
            uint errorCode = 2;
            try
            {
                // Reads maker note tag 0x4021 from IFD 0 as a 16-byte structure.
                errorCode = GetProperty(imageRef, DirectPropertyID(kFindMakerNote, 0x0000, 0x4021), 0, ref outData);
            }
            catch (Exception)
            {
            }
            return errorCode;
        }

        /// <summary>
        /// method of acquiring MAC tag information from image reference
        /// </summary>
        /// <param name="imageRef">image file reference pointer</param>
        /// <param name="outMacOffset">MAC tag offset address from header</param>
        /// <returns>result of API performance</returns>
        public static uint GetMacOffset(IntPtr imageRef, out UInt32 outMacOffset)
        {
            uint errorCode = 2;
            try
            {
                // Reads maker note tag 0x0083 as a 32-bit value giving the offset from the file
                // header.
                errorCode = EDSDKOriginal.EdsGetPropertyData(imageRef, DirectPropertyID(kFindMakerNote, 0x0000, 0x0083), 0, out outMacOffset);
            }
            catch (Exception)
            {
                outMacOffset = 0;
            }
            return errorCode;
        }

        /// <summary>
        /// method of acquiring Ecnd tag offset address from image reference
        /// </summary>
        /// <param name="imageRef">image file reference pointer</param>
        /// <param name="outEncOffset">Ecnd tag offset address from header</param>
        /// <returns>result of API performance</returns>
        public static uint GetEncDataOffset(IntPtr imageRef, out UInt32 outEncOffset)
        {
            uint errorCode = 2;
            try
            {
                EDSDKOriginal.EdsDataType propertyType;
                int propertySize;
                // Only the size of maker note tag 0x4014 is requested; that size is what is
                // returned as the offset, and the data itself is never read.
                errorCode = EDSDKOriginal.EdsGetPropertySize(imageRef, DirectPropertyID(kFindMakerNote, 0x0000, 0x4014), 0, out propertyType, out propertySize);
                // propertySize is assigned even when the call returns an error, so the caller must
                // check the returned code before using the offset.
                outEncOffset = (UInt32)propertySize;
            }
            catch (Exception)
            {
                outEncOffset = 0;
            }
            return errorCode;
        }

        /// <summary>
        /// method of acquiring thumbnail valid rect from image reference
        /// </summary>
        /// <param name="imageRef">image reference of the target</param>
        /// <param name="outRect">information of thumbnail valid rect structure</param>
        /// <returns>result of API performance</returns>
        public static uint GetThumbnailValidRect(IntPtr imageRef, ref EdsSecThumbnailValidRect outRect)
        {
            uint errorCode = 2;
            try
            {
                // Reads maker note tag 0x0013 as four 16-bit edges.
                errorCode = GetProperty(imageRef, DirectPropertyID(kFindMakerNote, 0x0000, 0x0013), 0, ref outRect);
            }
            catch (Exception)
            {
            }
            return errorCode;
        }

        /// <summary>
        /// method of acquiring type of the camera ID
        /// </summary>
        /// <param name="srcStream">stream pointer of the target</param>
        /// <param name="outXMCID">type of the camera ID for returned</param>
        /// <returns>result of API performance</returns>
        public static uint GetXMCID(IntPtr srcStream, out UInt32 outXMCID)
        {
            uint errorCode = 2;
            try
            {
                // Queried through the secure layer on a stream, not on an image reference as the
                // other tag reads are.
                errorCode = EDSDK.EDSDK.EdsSecGetPropertyData(srcStream, 0x0001, 0, out outXMCID);
            }
            catch (Exception)
            {
                outXMCID = 0;
            }
            return errorCode;
        }

        /// <summary>
        /// method of acquiring property data created.
        /// </summary>
        /// <param name="imageRef">image reference pointer</param>
        /// <param name="inPropertyID">property ID</param>
        /// <param name="inParam">additional information</param>
        /// <param name="outPropertyData">property data created, return value</param>
        /// <returns>result of API performance</returns>
        public static uint GetProperty(IntPtr imageRef, uint inPropertyID, int inParam, out uint outPropertyData)
        {
            uint errorCode = 2;
            try
            {
                errorCode = EDSDKOriginal.EdsGetPropertyData(imageRef, inPropertyID, inParam, out outPropertyData);
            }
            catch(Exception)
            {
                outPropertyData = 0;
            }
            return errorCode;
        }

        /// <summary>
        /// method of acquiring property data created.
        /// </summary>
        /// <param name="imageRef">image reference pointer</param>
        /// <param name="inPropertyID">property ID</param>
        /// <param name="inParam">additional information</param>
        /// <param name="outPropertyData">property data created, return value</param>
        /// <returns>result of API performance</returns>
        public static uint GetProperty(IntPtr imageRef, uint inPropertyID, int inParam, out EDSDKOriginal.EdsTime outPropertyData)
        {
            uint errorCode = 2;
            try
            {
                errorCode = EDSDKOriginal.EdsGetPropertyData(imageRef, inPropertyID, inParam, out outPropertyData);
            }
            catch (Exception)
            {
                outPropertyData = new EDSDKOriginal.EdsTime();
            }
            return errorCode;
        }

        /// <summary>
        /// method of acquiring property data created.
        /// </summary>
        /// <param name="imageRef">image reference pointer</param>
        /// <param name="inPropertyID">property ID</param>
        /// <param name="inParam">additional information</param>
        /// <param name="outPropertyData">property data created, return value</param>
        /// <returns>result of API performance</returns>
        public static uint GetProperty(IntPtr imageRef, uint inPropertyID, int inParam, out string outPropertyData)
        {
            uint errorCode = 2;
            try
            {
                errorCode = EDSDKOriginal.EdsGetPropertyData(imageRef, inPropertyID, inParam, out outPropertyData);
            }
            catch(Exception)
            {
                outPropertyData = "";
            }
            return errorCode;
        }

        /// <summary>
        ///  method of acquiring property data created.
        /// </summary>
        /// <param name="imageRef">image reference pointer</param>
        /// <param name="inPropertyID">property ID</param>
        /// <param name="inParam">additional information</param>
        /// <param name="outPropertyData">property data created, return value</param>
        /// <returns>result of API performance</returns>
        public static uint GetProperty(IntPtr imageRef, uint inPropertyID, int inParam, ref EDSDKOriginal.EdsPictureStyleDesc outPropertyData)
        {
            // Unmanaged buffer sized to the managed layout of the structure; it is freed in
            // finally on every path.
            IntPtr propertyData = Marshal.AllocHGlobal(Marshal.SizeOf(outPropertyData));
            uint errorCode = 2;
            try
            {
                errorCode = EDSDKOriginal.EdsGetPropertyData(imageRef, inPropertyID, inParam, Marshal.SizeOf(outPropertyData), propertyData);
            }
            catch (Exception)
            {
            }
            finally
            {
                // Runs even if the SDK call failed or threw, so on failure the output holds
                // whatever was in the uninitialized buffer; check the returned code first.
                outPropertyData = (EDSDKOriginal.EdsPictureStyleDesc)Marshal.PtrToStructure(propertyData, typeof(EDSDKOriginal.EdsPictureStyleDesc));
                Marshal.FreeHGlobal(propertyData);
            }
            return errorCode;
        }

        /// <summary>
        /// method of base information acquisition about camera item
        /// </summary>
        /// <param name="imageRef">variable of the target</param>
        /// <param name="inPropertyID">property ID</param>
        /// <param name="inParam">additional information</param>
        /// <param name="outPropertyData">property data created, return value</param>
        /// <returns>result of API performance</returns>
        public static uint GetProperty(IntPtr imageRef, uint inPropertyID, int inParam, ref EDSDKOriginal.EdsRational outPropertyData)
        {
            IntPtr propertyData = Marshal.AllocHGlobal(Marshal.SizeOf(outPropertyData));
            uint errorCode = 2;
            try
            {
                errorCode = EDSDKOriginal.EdsGetPropertyData(imageRef, inPropertyID, inParam, Marshal.SizeOf(outPropertyData), propertyData);
            }
            catch (Exception)
            {
            }
            finally
            {
                outPropertyData = (EDSDKOriginal.EdsRational)Marshal.PtrToStructure(propertyData, typeof(EDSDKOriginal.EdsRational));
                Marshal.FreeHGlobal(propertyData);
            }
            return errorCode;
        }

        /// <summary>
        /// method of acquiring property data created.
        /// </summary>
        /// <param name="imageRef">image reference pointer</param>
        /// <param name="inPropertyID">property ID</param>
        /// <param name="inParam">additional information</param>
        /// <param name="outPropertyData">property data created, return value</param>
        /// <returns>result of API performance</returns>
        public static uint GetProperty(IntPtr imageRef, uint inPropertyID, int inParam, ref EDSDKOriginal.EdsRational3 outPropertyData)
        {
            IntPtr propertyData = Marshal.AllocHGlobal(Marshal.SizeOf(outPropertyData));
            uint errorCode = 2;
            try
            {
                errorCode = EDSDKOriginal.EdsGetPropertyData(imageRef, inPropertyID, inParam, Marshal.SizeOf(outPropertyData), propertyData);
            }
            catch (Exception)
            {
            }
            finally
            {
                outPropertyData = (EDSDKOriginal.EdsRational3)Marshal.PtrToStructure(propertyData, typeof(EDSDKOriginal.EdsRational3));
                Marshal.FreeHGlobal(propertyData);
            }
            return errorCode;
        }

        /// <summary>
        /// method of acquiring property data created.
        /// </summary>
        /// <param name="imageRef">image reference pointer</param>
        /// <param name="inPropertyID">property ID</param>
        /// <param name="inParam">additional information</param>
        /// <param name="propertyData">property data created, return value</param>
        /// <returns>result of API performance</returns>
        public static uint GetProperty(IntPtr imageRef, uint inPropertyID, int inParam, ref int[] propertyData)
        {
            // Buffer size is element size times the array length the caller passed in, so the
            // caller picks how many values to read. An empty array throws here, before the try
            // block.
            int propertySize = (Marshal.SizeOf(propertyData[0]) * propertyData.Length);

            IntPtr unmanagedPointer = Marshal.AllocHGlobal(propertySize);
            uint errorCode = 2;
            try
            {
                errorCode = EDSDKOriginal.EdsGetPropertyData(imageRef, inPropertyID, inParam, propertySize, unmanagedPointer);
            }
            catch (Exception)
            {
            }
            finally
            {
                // Copies back exactly the requested number of ints, whether or not the call
                // succeeded.
                Marshal.Copy(unmanagedPointer, propertyData, 0, propertyData.Length);
                Marshal.FreeHGlobal(unmanagedPointer);
            }
            return errorCode;
        }

        /// <summary>
        /// method of acquiring property data created.
        /// </summary>
        /// <param name="imageRef">image reference pointer</param>
        /// <param name="inPropertyID">property ID</param>
        /// <param name="inParam">additional information</param>
        /// <param name="outRect">EdsSecThumbnailValidRect information of thumbnail valid rect structure</param>
        /// <returns>result of API performance</returns>
        public static uint GetProperty(IntPtr imageRef, uint inPropertyID, int inParam, ref EdsSecThumbnailValidRect outRect)
        {
            // Size is fixed rather than taken from the structure; it must stay at 8 to match the
            // four short fields below.
            IntPtr propertyData = Marshal.AllocHGlobal(8); // 2Byte * (Left/Right/Top/Bottom)
            uint errorCode = 2;
            try
            {
                errorCode = EDSDKOriginal.EdsGetPropertyData(imageRef, inPropertyID, inParam, 8, propertyData);
            }
            catch (Exception)
            {
            }
            finally
            {
                outRect = (EdsSecThumbnailValidRect)Marshal.PtrToStructure(propertyData, typeof(EdsSecThumbnailValidRect));
                Marshal.FreeHGlobal(propertyData);
            }
            return errorCode;
        }

        /// <summary>
        /// method of acquiring property data created.
        /// </summary>
        /// <param name="imageRef">image reference pointer</param>
        /// <param name="inPropertyID">property ID</param>
        /// <param name="inParam">additional information</param>
        /// <param name="outData">EdsSecMultipleExposure information of EdsSecMultipleExposures structure</param>
        /// <returns>result of API performance</returns>
        public static uint GetProperty(IntPtr imageRef, uint inPropertyID, int inParam, ref EdsSecMultipleExposure outData)
        {
            // Fixed at 16 bytes to match the four uint fields of EdsSecMultipleExposure; change
            // both together.
            IntPtr unmanagedPointer = Marshal.AllocHGlobal(16); // 4Byte * 4
            uint errorCode = 2;
            try
            {
                errorCode = EDSDKOriginal.EdsGetPropertyData(imageRef, inPropertyID, inParam, 16, unmanagedPointer);
            }
            catch (Exception)
            {
            }
            finally
            {
                outData = (EdsSecMultipleExposure)Marshal.PtrToStructure(unmanagedPointer, typeof(EdsSecMultipleExposure));
                Marshal.FreeHGlobal(unmanagedPointer);
            }
            return errorCode;
        }
        #endregion

        #region Structures

        /// <summary>
        /// multiple exposure setting
        /// </summary>
        public struct EdsSecMultipleExposure
        {
            public uint Length;
            public uint MultipleExposure;
            public uint ExposureShots;
            public uint AutoGain;
        }

        /// <summary>
        /// thumbnail valid rect
        /// </summary>
        public struct EdsSecThumbnailValidRect
        {
            public short Left;
            public short Right;
            public short Top;
            public short Bottom;
        }

        #endregion
    }
}
