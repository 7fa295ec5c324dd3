/*
 * Translates a vehicle index to its race number. For an index past the end of the array, it logs
 * both use-case labels and returns 255 minus the index; for example, index 21 with 20 entries
 * gives 234.
 */
namespace UDPRaceResultScraper;

internal class RaceNumberFromVehicleIdxQuery
{
    public static byte Fetch(byte vehicleIdx, byte[] raceNumbersByVehicleIdx, string useCase, string innerUseCase)
    {
        if (vehicleIdx < raceNumbersByVehicleIdx.Length)
        {
            return raceNumbersByVehicleIdx[vehicleIdx];
        }
        else
        {
            Console.WriteLine($"UseCase: {useCase} | {innerUseCase}. VehicleIdx '{vehicleIdx}' was out of raceNumbersByVehicleIdx bounds ({raceNumbersByVehicleIdx.Length}). Instead used 255-VehivleIdx.");
            return (byte) (255 - vehicleIdx);
        }
    }
}
