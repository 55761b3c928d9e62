/*
 * Typed access to one node map's features by name. GetFeatureType and the Is checks describe a
 * feature, the Get*Feature calls return a typed wrapper, and callbacks attach to a named feature.
 * The port calls read and write raw addresses, and the Save and Load calls write and read feature
 * files.
 */
using System;
using System.Collections.Generic;

namespace GxIAPINET
{
    /// <summary>
    /// The features of one node map (camera, local device, interface, stream or chunk data).
    /// </summary>
    public abstract class IGXFeatureControl
    {
        public IGXFeatureControl()
        {
        }

        /// <summary>
        /// Fills the caller's list rather than returning a new one.
        /// </summary>
        public abstract void GetFeatureNameList(List<string> listFeatureNameList);

        public abstract GX_FEATURE_TYPE GetFeatureType(string strFeatureName);

        /// <summary>
        /// These checks let a caller test a feature before asking for its typed wrapper.
        /// </summary>
        public abstract bool IsImplemented(string strFeatureName);

        public abstract bool IsReadable(string strFeatureName);

        public abstract bool IsWritable(string strFeatureName);

        /// <summary>
        /// Each accessor takes the feature name; GetFeatureType tells which accessor matches that
        /// feature.
        /// </summary>
        public abstract IIntFeature GetIntFeature(string strFeatureName);

        public abstract IFloatFeature GetFloatFeature(string strFeatureName);

        public abstract IEnumFeature GetEnumFeature(string strFeatureName);

        public abstract IBoolFeature GetBoolFeature(string strFeatureName);

        public abstract IStringFeature GetStringFeature(string strFeatureName);

        public abstract ICommandFeature GetCommandFeature(string strFeatureName);

        public abstract IRegisterFeature GetRegisterFeature(string strFeatureName);

        /// <summary>
        /// The returned handle is the only argument UnregisterFeatureCallback takes.
        /// </summary>
        public abstract GX_FEATURE_CALLBACK_HANDLE RegisterFeatureCallback(string strFeatureName, object objUserParam, FeatureDelegate delFeatureNotify);

        public abstract void UnregisterFeatureCallback(GX_FEATURE_CALLBACK_HANDLE hCallback);

        /// <summary>
        /// Takes a 64-bit address and a byte count by value, unlike the ref size of the native
        /// GXReadPort.
        /// </summary>
        public abstract void ReadPort(ulong uiAddress, byte[] buffer, uint piSize);

        public abstract void WritePort(ulong uiAddress, byte[] buffer, uint piSize);

        /// <summary>
        /// The entry count goes by reference, as in GXReadPortStacked.
        /// </summary>
        public abstract void ReadPortStacked(GX_REGISTER_STACK_ENTRY[] arrEntries, ref uint nNumEntries);

        public abstract void WritePortStacked(GX_REGISTER_STACK_ENTRY[] arrEntries, ref uint nNumEntries);

        public abstract void FeatureSave(string strFilePath);

        public abstract void FeatureLoad(string strFilePath);

        public abstract void FeatureSaveW(string strWFilePath);

        public abstract void FeatureLoadW(string strWFilePath);
    }
}
