/*
 * Declares an empty internal class with only a parameterless constructor.
 */
namespace ECompasGPS
{
    class ECCalcClass
    {
        public ECCalcClass()
        {

        }




    }

}
