using System;

#if UNITY_5_3_OR_NEWER && NATIVE_SHARED_LIB
using UnityEngine;
#else
using System.Runtime.InteropServices;
#endif

using Ixtarex.Logs;
using Ixtarex.Util;
using Ixtarex.Collections;
using Ixtarex.Templates;




namespace Ixtarex.Engine
{
    public class PS3NoiseSampler : PS3Sampler, System.IDisposable, INativeReference
    {

        uint seed;
        glitch.ps3.E_NOISE_TYPE noiseType;
        glitch.ps3.E_PERTURBATION_TYPE perturbationType;
        float perturbationAmplitude;
        float perturbationFrequency;
        float perturbationNormalizeLength;
        int fractalOctaves;
        float fractalLacunarity;
        float fractalGain;
        glitch.ps3.E_FRACTAL_TYPE fractalType;
        glitch.ps3.E_CELLULAR_RETURN_TYPE cellularReturnType;
        glitch.ps3.E_DISTANCE_FUNC cellularDistanceFunction;
        glitch.ps3.E_NOISE_TYPE cellularNoiseLookupType;
        float cellularNoiseLookupFrequency;
        float cellularJitter;
        int perturbationFractalOctaves;
        float perturbationFractalLacunarity;
        float perturbationFractalGain;

        [TemplateIgnore(true)]
        IntPtr self = IntPtr.Zero;
        bool disposed = false;

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void PS3NoiseSampler_Destruct(IntPtr self);
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void PS3NoiseSampler_SetSeed_private(IntPtr sampler, uint seed);
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void PS3NoiseSampler_SetNoiseType_private(IntPtr sampler, glitch.ps3.E_NOISE_TYPE type);
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void PS3NoiseSampler_SetPerturbType_private(IntPtr sampler, glitch.ps3.E_PERTURBATION_TYPE perturbType);
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void PS3NoiseSampler_SetPerturbAmp_private(IntPtr sampler, float perturbAmp);
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void PS3NoiseSampler_SetPerturbFrequency_private(IntPtr sampler, float perturbFrequency);
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void PS3NoiseSampler_SetPerturbNormaliseLength_private(IntPtr sampler, float perturbNormaliseLength);
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void PS3NoiseSampler_SetFractalOctaves_private(IntPtr sampler, Int32 octaves);
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void PS3NoiseSampler_SetFractalLacunarity_private(IntPtr sampler, float lacunarity);
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void PS3NoiseSampler_SetFractalGain_private(IntPtr sampler, float gain);
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void PS3NoiseSampler_SetFractalType_private(IntPtr sampler, glitch.ps3.E_FRACTAL_TYPE fractalType);
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void PS3NoiseSampler_SetCellularReturnType_private(IntPtr sampler, glitch.ps3.E_CELLULAR_RETURN_TYPE cellularReturnType);
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void PS3NoiseSampler_SetCellularDistanceFunction_private(IntPtr sampler, glitch.ps3.E_DISTANCE_FUNC cellularDistanceFunction);
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void PS3NoiseSampler_SetCellularNoiseLookupType_private(IntPtr sampler, glitch.ps3.E_NOISE_TYPE cellularNoiseLookupType);
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void PS3NoiseSampler_SetCellularNoiseLookupFrequency_private(IntPtr sampler, float cellularNoiseLookupFrequency);
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void PS3NoiseSampler_SetCellularJitter_private(IntPtr sampler, float cellularJitter);
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void PS3NoiseSampler_SetPerturbFractalOctaves_private(IntPtr sampler, int perturbOctaves);
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void PS3NoiseSampler_SetPerturbFractalLacunarity_private(IntPtr sampler, float perturbLacunarity);
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void PS3NoiseSampler_SetPerturbFractalGain_private(IntPtr sampler, float perturbGain);
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern uint PS3NoiseSampler_GetSeed_private(IntPtr sampler);
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern glitch.ps3.E_NOISE_TYPE PS3NoiseSampler_GetNoiseType_private(IntPtr sampler);
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern glitch.ps3.E_PERTURBATION_TYPE PS3NoiseSampler_GetPerturbType_private(IntPtr sampler);
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern float PS3NoiseSampler_GetPerturbAmp_private(IntPtr sampler);
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern float PS3NoiseSampler_GetPerturbFrequency_private(IntPtr sampler);
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern float PS3NoiseSampler_GetPerturbNormaliseLength_private(IntPtr sampler);
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 PS3NoiseSampler_GetFractalOctaves_private(IntPtr sampler);
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern float PS3NoiseSampler_GetFractalLacunarity_private(IntPtr sampler);
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern float PS3NoiseSampler_GetFractalGain_private(IntPtr sampler);
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern glitch.ps3.E_FRACTAL_TYPE PS3NoiseSampler_GetFractalType_private(IntPtr sampler);
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern glitch.ps3.E_CELLULAR_RETURN_TYPE PS3NoiseSampler_GetCellularReturnType_private(IntPtr sampler);
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern glitch.ps3.E_DISTANCE_FUNC PS3NoiseSampler_GetCellularDistanceFunction_private(IntPtr sampler);
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern glitch.ps3.E_NOISE_TYPE PS3NoiseSampler_GetCellularNoiseLookupType_private(IntPtr sampler);
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern float PS3NoiseSampler_GetCellularNoiseLookupFrequency_private(IntPtr sampler);
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern float PS3NoiseSampler_GetCellularJitter_private(IntPtr sampler);
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 PS3NoiseSampler_GetPerturbFractalOctaves_private(IntPtr sampler);
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern float PS3NoiseSampler_GetPerturbFractalLacunarity_private(IntPtr sampler);
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern float PS3NoiseSampler_GetPerturbFractalGain_private(IntPtr sampler);

        bool autoDestroy = true;


        public PS3NoiseSampler()
        {

        }

        public override void Bind(System.IntPtr glitchSampler, bool init)
        {

            base.Bind(glitchSampler, init);

            if (init)
            {

                this.seed = PS3NoiseSampler.GetSeed_private(Handle);
                this.noiseType = PS3NoiseSampler.GetNoiseType_private(Handle);
                this.perturbationType = PS3NoiseSampler.GetPerturbType_private(Handle);
                this.perturbationAmplitude = PS3NoiseSampler.GetPerturbAmp_private(Handle);
                this.perturbationFrequency = PS3NoiseSampler.GetPerturbFrequency_private(Handle);
                this.perturbationNormalizeLength = PS3NoiseSampler.GetPerturbNormaliseLength_private(Handle);
                this.fractalOctaves = PS3NoiseSampler.GetFractalOctaves_private(Handle);
                this.fractalLacunarity = PS3NoiseSampler.GetFractalLacunarity_private(Handle);
                this.fractalGain = PS3NoiseSampler.GetFractalGain_private(Handle);
                this.fractalType = PS3NoiseSampler.GetFractalType_private(Handle);
                this.cellularReturnType = PS3NoiseSampler.GetCellularReturnType_private(Handle);
                this.cellularDistanceFunction = PS3NoiseSampler.GetCellularDistanceFunction_private(Handle);
                this.cellularNoiseLookupType = PS3NoiseSampler.GetCellularNoiseLookupType_private(Handle);
                this.cellularNoiseLookupFrequency = PS3NoiseSampler.GetCellularNoiseLookupFrequency_private(Handle);
                this.cellularJitter = PS3NoiseSampler.GetCellularJitter_private(Handle);
                this.perturbationFractalOctaves = PS3NoiseSampler.GetPerturbFractalOctaves_private(Handle);
                this.perturbationFractalLacunarity = PS3NoiseSampler.GetPerturbFractalLacunarity_private(Handle);
                this.perturbationFractalGain = PS3NoiseSampler.GetPerturbFractalGain_private(Handle);
            }
            else
            {

                PS3NoiseSampler.SetSeed_private(Handle,  this.seed);
                PS3NoiseSampler.SetNoiseType_private(Handle,  this.noiseType);
                PS3NoiseSampler.SetPerturbType_private(Handle,  this.perturbationType);
                PS3NoiseSampler.SetPerturbAmp_private(Handle,  this.perturbationAmplitude);
                PS3NoiseSampler.SetPerturbFrequency_private(Handle,  this.perturbationFrequency);
                PS3NoiseSampler.SetPerturbNormaliseLength_private(Handle,  this.perturbationNormalizeLength);
                PS3NoiseSampler.SetFractalOctaves_private(Handle,  this.fractalOctaves);
                PS3NoiseSampler.SetFractalLacunarity_private(Handle,  this.fractalLacunarity);
                PS3NoiseSampler.SetFractalGain_private(Handle,  this.fractalGain);
                PS3NoiseSampler.SetFractalType_private(Handle,  this.fractalType);
                PS3NoiseSampler.SetCellularReturnType_private(Handle,  this.cellularReturnType);
                PS3NoiseSampler.SetCellularDistanceFunction_private(Handle,  this.cellularDistanceFunction);
                PS3NoiseSampler.SetCellularNoiseLookupType_private(Handle,  this.cellularNoiseLookupType);
                PS3NoiseSampler.SetCellularNoiseLookupFrequency_private(Handle,  this.cellularNoiseLookupFrequency);
                PS3NoiseSampler.SetCellularJitter_private(Handle,  this.cellularJitter);
                PS3NoiseSampler.SetPerturbFractalOctaves_private(Handle,  this.perturbationFractalOctaves);
                PS3NoiseSampler.SetPerturbFractalLacunarity_private(Handle,  this.perturbationFractalLacunarity);
                PS3NoiseSampler.SetPerturbFractalGain_private(Handle,  this.perturbationFractalGain);
            }
        }

        public override bool Equals(object obj)
        {

            var obj_asT = obj as PS3NoiseSampler;
            if (obj_asT == null)
                return false;
            return 
                this.seed.Equals(obj_asT.seed) &&
                this.noiseType.Equals(obj_asT.noiseType) &&
                this.perturbationType.Equals(obj_asT.perturbationType) &&
                this.perturbationAmplitude.Equals(obj_asT.perturbationAmplitude) &&
                this.perturbationFrequency.Equals(obj_asT.perturbationFrequency) &&
                this.perturbationNormalizeLength.Equals(obj_asT.perturbationNormalizeLength) &&
                this.fractalOctaves.Equals(obj_asT.fractalOctaves) &&
                this.fractalLacunarity.Equals(obj_asT.fractalLacunarity) &&
                this.fractalGain.Equals(obj_asT.fractalGain) &&
                this.fractalType.Equals(obj_asT.fractalType) &&
                this.cellularReturnType.Equals(obj_asT.cellularReturnType) &&
                this.cellularDistanceFunction.Equals(obj_asT.cellularDistanceFunction) &&
                this.cellularNoiseLookupType.Equals(obj_asT.cellularNoiseLookupType) &&
                this.cellularNoiseLookupFrequency.Equals(obj_asT.cellularNoiseLookupFrequency) &&
                this.cellularJitter.Equals(obj_asT.cellularJitter) &&
                this.perturbationFractalOctaves.Equals(obj_asT.perturbationFractalOctaves) &&
                this.perturbationFractalLacunarity.Equals(obj_asT.perturbationFractalLacunarity) &&
                this.perturbationFractalGain.Equals(obj_asT.perturbationFractalGain) &&
                true;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                int hash = 17;
                hash = hash * 31 + this.seed.GetHashCode();
                hash = hash * 31 + this.noiseType.GetHashCode();
                hash = hash * 31 + this.perturbationType.GetHashCode();
                hash = hash * 31 + this.perturbationAmplitude.GetHashCode();
                hash = hash * 31 + this.perturbationFrequency.GetHashCode();
                hash = hash * 31 + this.perturbationNormalizeLength.GetHashCode();
                hash = hash * 31 + this.fractalOctaves.GetHashCode();
                hash = hash * 31 + this.fractalLacunarity.GetHashCode();
                hash = hash * 31 + this.fractalGain.GetHashCode();
                hash = hash * 31 + this.fractalType.GetHashCode();
                hash = hash * 31 + this.cellularReturnType.GetHashCode();
                hash = hash * 31 + this.cellularDistanceFunction.GetHashCode();
                hash = hash * 31 + this.cellularNoiseLookupType.GetHashCode();
                hash = hash * 31 + this.cellularNoiseLookupFrequency.GetHashCode();
                hash = hash * 31 + this.cellularJitter.GetHashCode();
                hash = hash * 31 + this.perturbationFractalOctaves.GetHashCode();
                hash = hash * 31 + this.perturbationFractalLacunarity.GetHashCode();
                hash = hash * 31 + this.perturbationFractalGain.GetHashCode();
                return hash;
            }
        }
        public uint Seed
        {
            get
            {
                return this.seed;
            }
            set
            {
                if (value != seed && IntPtr.Zero != Handle)
                {

                    PS3NoiseSampler.SetSeed_private(Handle, value);
                }
                this.seed = value;
            }
        }
        public glitch.ps3.E_NOISE_TYPE NoiseType
        {
            get
            {
                return this.noiseType;
            }
            set
            {
                if (value != noiseType && IntPtr.Zero != Handle)
                {

                    PS3NoiseSampler.SetNoiseType_private(Handle, value);
                }
                this.noiseType = value;
            }
        }
        public glitch.ps3.E_PERTURBATION_TYPE PerturbationType
        {
            get
            {
                return this.perturbationType;
            }
            set
            {
                if (value != perturbationType && IntPtr.Zero != Handle)
                {

                    PS3NoiseSampler.SetPerturbType_private(Handle, value);
                }
                this.perturbationType = value;
            }
        }
        public float PerturbationAmplitude
        {
            get
            {
                return this.perturbationAmplitude;
            }
            set
            {
                if (value != perturbationAmplitude && IntPtr.Zero != Handle)
                {

                    PS3NoiseSampler.SetPerturbAmp_private(Handle, value);
                }
                this.perturbationAmplitude = value;
            }
        }
        public float PerturbationFrequency
        {
            get
            {
                return this.perturbationFrequency;
            }
            set
            {
                if (value != perturbationFrequency && IntPtr.Zero != Handle)
                {

                    PS3NoiseSampler.SetPerturbFrequency_private(Handle, value);
                }
                this.perturbationFrequency = value;
            }
        }
        public float PerturbationNormalizeLength
        {
            get
            {
                return this.perturbationNormalizeLength;
            }
            set
            {
                if (value != perturbationNormalizeLength && IntPtr.Zero != Handle)
                {

                    PS3NoiseSampler.SetPerturbNormaliseLength_private(Handle, value);
                }
                this.perturbationNormalizeLength = value;
            }
        }
        public int FractalOctaves
        {
            get
            {
                return this.fractalOctaves;
            }
            set
            {
                if (value != fractalOctaves && IntPtr.Zero != Handle)
                {

                    PS3NoiseSampler.SetFractalOctaves_private(Handle, value);
                }
                this.fractalOctaves = value;
            }
        }
        public float FractalLacunarity
        {
            get
            {
                return this.fractalLacunarity;
            }
            set
            {
                if (value != fractalLacunarity && IntPtr.Zero != Handle)
                {

                    PS3NoiseSampler.SetFractalLacunarity_private(Handle, value);
                }
                this.fractalLacunarity = value;
            }
        }
        public float FractalGain
        {
            get
            {
                return this.fractalGain;
            }
            set
            {
                if (value != fractalGain && IntPtr.Zero != Handle)
                {

                    PS3NoiseSampler.SetFractalGain_private(Handle, value);
                }
                this.fractalGain = value;
            }
        }
        public glitch.ps3.E_FRACTAL_TYPE FractalType
        {
            get
            {
                return this.fractalType;
            }
            set
            {
                if (value != fractalType && IntPtr.Zero != Handle)
                {

                    PS3NoiseSampler.SetFractalType_private(Handle, value);
                }
                this.fractalType = value;
            }
        }
        public glitch.ps3.E_CELLULAR_RETURN_TYPE CellularReturnType
        {
            get
            {
                return this.cellularReturnType;
            }
            set
            {
                if (value != cellularReturnType && IntPtr.Zero != Handle)
                {

                    PS3NoiseSampler.SetCellularReturnType_private(Handle, value);
                }
                this.cellularReturnType = value;
            }
        }
        public glitch.ps3.E_DISTANCE_FUNC CellularDistanceFunction
        {
            get
            {
                return this.cellularDistanceFunction;
            }
            set
            {
                if (value != cellularDistanceFunction && IntPtr.Zero != Handle)
                {

                    PS3NoiseSampler.SetCellularDistanceFunction_private(Handle, value);
                }
                this.cellularDistanceFunction = value;
            }
        }
        public glitch.ps3.E_NOISE_TYPE CellularNoiseLookupType
        {
            get
            {
                return this.cellularNoiseLookupType;
            }
            set
            {
                if (value != cellularNoiseLookupType && IntPtr.Zero != Handle)
                {

                    PS3NoiseSampler.SetCellularNoiseLookupType_private(Handle, value);
                }
                this.cellularNoiseLookupType = value;
            }
        }
        public float CellularNoiseLookupFrequency
        {
            get
            {
                return this.cellularNoiseLookupFrequency;
            }
            set
            {
                if (value != cellularNoiseLookupFrequency && IntPtr.Zero != Handle)
                {

                    PS3NoiseSampler.SetCellularNoiseLookupFrequency_private(Handle, value);
                }
                this.cellularNoiseLookupFrequency = value;
            }
        }
        public float CellularJitter
        {
            get
            {
                return this.cellularJitter;
            }
            set
            {
                if (value != cellularJitter && IntPtr.Zero != Handle)
                {

                    PS3NoiseSampler.SetCellularJitter_private(Handle, value);
                }
                this.cellularJitter = value;
            }
        }
        public int PerturbationFractalOctaves
        {
            get
            {
                return this.perturbationFractalOctaves;
            }
            set
            {
                if (value != perturbationFractalOctaves && IntPtr.Zero != Handle)
                {

                    PS3NoiseSampler.SetPerturbFractalOctaves_private(Handle, value);
                }
                this.perturbationFractalOctaves = value;
            }
        }
        public float PerturbationFractalLacunarity
        {
            get
            {
                return this.perturbationFractalLacunarity;
            }
            set
            {
                if (value != perturbationFractalLacunarity && IntPtr.Zero != Handle)
                {

                    PS3NoiseSampler.SetPerturbFractalLacunarity_private(Handle, value);
                }
                this.perturbationFractalLacunarity = value;
            }
        }
        public float PerturbationFractalGain
        {
            get
            {
                return this.perturbationFractalGain;
            }
            set
            {
                if (value != perturbationFractalGain && IntPtr.Zero != Handle)
                {

                    PS3NoiseSampler.SetPerturbFractalGain_private(Handle, value);
                }
                this.perturbationFractalGain = value;
            }
        }

        [TemplateIgnore(true)]
        IntPtr INativeReference.Self
        {
            get
            {
                if (self == IntPtr.Zero)
                    throw new ObjectDisposedException("Object " + GetType().Name + " is disposed.");
                return self;
            }
        }

        protected event Action Disposing = null;

        protected void InitSelf(IntPtr _self, bool autoDestroy = true)
        {
            self = _self;
            this.autoDestroy = autoDestroy;
            if(!autoDestroy)
                System.GC.SuppressFinalize(this);
        }

        private void CloseHandle()
        {
            if (self != IntPtr.Zero && autoDestroy)
            {
                PS3NoiseSampler_Destruct(self);
                self = IntPtr.Zero;
            }

        }

        void System.IDisposable.Dispose()
        {
            Dispose2(true);
            System.GC.SuppressFinalize(this);
        }

        public void Dispose()
        {
            (this as System.IDisposable).Dispose();
        }

        protected virtual void Dispose2(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    if (Disposing != null)
                        Disposing();
                }
                CloseHandle();
                disposed = true;
            }
        }

        ~PS3NoiseSampler()
        {
            #if UNITY_5_3_OR_NEWER
            Debug.Log("WARNING: PS3NoiseSampler was not disposed");
            #else
            System.Console.WriteLine("WARNING: Object of type PS3NoiseSampler was not disposed");
            #endif
        }
        protected static void SetSeed_private(IntPtr sampler, uint seed)
        {
            PS3NoiseSampler_SetSeed_private(sampler, seed);
        }
        protected static void SetNoiseType_private(IntPtr sampler, glitch.ps3.E_NOISE_TYPE type)
        {
            PS3NoiseSampler_SetNoiseType_private(sampler, type);
        }
        protected static void SetPerturbType_private(IntPtr sampler, glitch.ps3.E_PERTURBATION_TYPE perturbType)
        {
            PS3NoiseSampler_SetPerturbType_private(sampler, perturbType);
        }
        protected static void SetPerturbAmp_private(IntPtr sampler, float perturbAmp)
        {
            PS3NoiseSampler_SetPerturbAmp_private(sampler, perturbAmp);
        }
        protected static void SetPerturbFrequency_private(IntPtr sampler, float perturbFrequency)
        {
            PS3NoiseSampler_SetPerturbFrequency_private(sampler, perturbFrequency);
        }
        protected static void SetPerturbNormaliseLength_private(IntPtr sampler, float perturbNormaliseLength)
        {
            PS3NoiseSampler_SetPerturbNormaliseLength_private(sampler, perturbNormaliseLength);
        }
        protected static void SetFractalOctaves_private(IntPtr sampler, Int32 octaves)
        {
            PS3NoiseSampler_SetFractalOctaves_private(sampler, octaves);
        }
        protected static void SetFractalLacunarity_private(IntPtr sampler, float lacunarity)
        {
            PS3NoiseSampler_SetFractalLacunarity_private(sampler, lacunarity);
        }
        protected static void SetFractalGain_private(IntPtr sampler, float gain)
        {
            PS3NoiseSampler_SetFractalGain_private(sampler, gain);
        }
        protected static void SetFractalType_private(IntPtr sampler, glitch.ps3.E_FRACTAL_TYPE fractalType)
        {
            PS3NoiseSampler_SetFractalType_private(sampler, fractalType);
        }
        protected static void SetCellularReturnType_private(IntPtr sampler, glitch.ps3.E_CELLULAR_RETURN_TYPE cellularReturnType)
        {
            PS3NoiseSampler_SetCellularReturnType_private(sampler, cellularReturnType);
        }
        protected static void SetCellularDistanceFunction_private(IntPtr sampler, glitch.ps3.E_DISTANCE_FUNC cellularDistanceFunction)
        {
            PS3NoiseSampler_SetCellularDistanceFunction_private(sampler, cellularDistanceFunction);
        }
        protected static void SetCellularNoiseLookupType_private(IntPtr sampler, glitch.ps3.E_NOISE_TYPE cellularNoiseLookupType)
        {
            PS3NoiseSampler_SetCellularNoiseLookupType_private(sampler, cellularNoiseLookupType);
        }
        protected static void SetCellularNoiseLookupFrequency_private(IntPtr sampler, float cellularNoiseLookupFrequency)
        {
            PS3NoiseSampler_SetCellularNoiseLookupFrequency_private(sampler, cellularNoiseLookupFrequency);
        }
        protected static void SetCellularJitter_private(IntPtr sampler, float cellularJitter)
        {
            PS3NoiseSampler_SetCellularJitter_private(sampler, cellularJitter);
        }
        protected static void SetPerturbFractalOctaves_private(IntPtr sampler, int perturbOctaves)
        {
            PS3NoiseSampler_SetPerturbFractalOctaves_private(sampler, perturbOctaves);
        }
        protected static void SetPerturbFractalLacunarity_private(IntPtr sampler, float perturbLacunarity)
        {
            PS3NoiseSampler_SetPerturbFractalLacunarity_private(sampler, perturbLacunarity);
        }
        protected static void SetPerturbFractalGain_private(IntPtr sampler, float perturbGain)
        {
            PS3NoiseSampler_SetPerturbFractalGain_private(sampler, perturbGain);
        }
        protected static uint GetSeed_private(IntPtr sampler)
        {
            return PS3NoiseSampler_GetSeed_private(sampler);
        }
        protected static glitch.ps3.E_NOISE_TYPE GetNoiseType_private(IntPtr sampler)
        {
            return PS3NoiseSampler_GetNoiseType_private(sampler);
        }
        protected static glitch.ps3.E_PERTURBATION_TYPE GetPerturbType_private(IntPtr sampler)
        {
            return PS3NoiseSampler_GetPerturbType_private(sampler);
        }
        protected static float GetPerturbAmp_private(IntPtr sampler)
        {
            return PS3NoiseSampler_GetPerturbAmp_private(sampler);
        }
        protected static float GetPerturbFrequency_private(IntPtr sampler)
        {
            return PS3NoiseSampler_GetPerturbFrequency_private(sampler);
        }
        protected static float GetPerturbNormaliseLength_private(IntPtr sampler)
        {
            return PS3NoiseSampler_GetPerturbNormaliseLength_private(sampler);
        }
        protected static Int32 GetFractalOctaves_private(IntPtr sampler)
        {
            return PS3NoiseSampler_GetFractalOctaves_private(sampler);
        }
        protected static float GetFractalLacunarity_private(IntPtr sampler)
        {
            return PS3NoiseSampler_GetFractalLacunarity_private(sampler);
        }
        protected static float GetFractalGain_private(IntPtr sampler)
        {
            return PS3NoiseSampler_GetFractalGain_private(sampler);
        }
        protected static glitch.ps3.E_FRACTAL_TYPE GetFractalType_private(IntPtr sampler)
        {
            return PS3NoiseSampler_GetFractalType_private(sampler);
        }
        protected static glitch.ps3.E_CELLULAR_RETURN_TYPE GetCellularReturnType_private(IntPtr sampler)
        {
            return PS3NoiseSampler_GetCellularReturnType_private(sampler);
        }
        protected static glitch.ps3.E_DISTANCE_FUNC GetCellularDistanceFunction_private(IntPtr sampler)
        {
            return PS3NoiseSampler_GetCellularDistanceFunction_private(sampler);
        }
        protected static glitch.ps3.E_NOISE_TYPE GetCellularNoiseLookupType_private(IntPtr sampler)
        {
            return PS3NoiseSampler_GetCellularNoiseLookupType_private(sampler);
        }
        protected static float GetCellularNoiseLookupFrequency_private(IntPtr sampler)
        {
            return PS3NoiseSampler_GetCellularNoiseLookupFrequency_private(sampler);
        }
        protected static float GetCellularJitter_private(IntPtr sampler)
        {
            return PS3NoiseSampler_GetCellularJitter_private(sampler);
        }
        protected static Int32 GetPerturbFractalOctaves_private(IntPtr sampler)
        {
            return PS3NoiseSampler_GetPerturbFractalOctaves_private(sampler);
        }
        protected static float GetPerturbFractalLacunarity_private(IntPtr sampler)
        {
            return PS3NoiseSampler_GetPerturbFractalLacunarity_private(sampler);
        }
        protected static float GetPerturbFractalGain_private(IntPtr sampler)
        {
            return PS3NoiseSampler_GetPerturbFractalGain_private(sampler);
        }
    }
}
