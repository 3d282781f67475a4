/*
 * Video capture output format and encoder choices. Each COUNT member equals the number of kinds
 * before it: 3 formats and 6 encoders.
 */
using glitch.image;
using glitch.video;

namespace glitch.util
{
    public enum E_VIDEO_CAPTURE_OUTPUT_MODE
    {
        EVCOM_IMAGES,
        EVCOM_MOV,
        EVCOM_AVI,
        EVCOM_COUNT
    }

    public enum E_VIDEO_CAPTURE_VIDEO_ENCODER
    {
        EVCVE_H264,
        EVCVE_PHOTO_JPEG,
        EVCVE_PRORES_PROXY,
        EVCVE_PRORES,
        EVCVE_PRORES_LT,
        EVCVE_PRORES_HQ,
        EVCVE_COUNT
    };
}
