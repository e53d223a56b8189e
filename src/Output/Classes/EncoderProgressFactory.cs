/*
 * Chooses the project encoder for the media format selected in an OutputPageData. Blu-ray and DVD
 * formats get their disc encoders together with the burning data, and every other format gets the
 * plain ProjectEncoder.
 */
using MovieStudio.Adav.classes;
using MovieStudio.Classes;

namespace MovieStudio.Output.Classes
{
    public class EncoderProgressFactory
    {
        private static bool isDvdProject(OutputPageData data)
        {
            return data.SelectedMediaFormat.MediaFormatSubType ==
                   Interop.Profile.MediaFormat.MediaFormatSubTypeEnum.DVD;
        }

        private static bool isBlurayProject(OutputPageData data)
        {
            return data.SelectedMediaFormat.MediaFormatSubType ==
                   Interop.Profile.MediaFormat.MediaFormatSubTypeEnum.Bluray;
        }

        /// <summary>
        /// Both checks read data.SelectedMediaFormat directly, so it must be set before this call.
        /// Blu-ray is tested first, and BurningData goes only to the two disc encoders.
        /// </summary>
        public static IProjectEncoder CreateEncoder(OutputPageData data, BurningData burningData)
        {
            if (isBlurayProject(data))
            {
                return new ProjectEncoderBluray(data, burningData);
            }
            if (isDvdProject(data))
            {
                return new ProjectEncoderDVD(data, burningData);
            }
            return new ProjectEncoder(data);
        }
    }
}
