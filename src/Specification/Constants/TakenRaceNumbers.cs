/*
 * Race numbers listed as taken. The members have explicit, non-contiguous values, and 1 is held as
 * LastWinner. The numeric values carry the meaning, so a member cast to byte can be compared with
 * a participant's m_raceNumber.
 */
namespace UDPRaceResultScraper.Specification.Constants
{
    internal enum TakenRaceNumbers
    {
        LastWinner = 1,
        LoganSargeant = 2,
        DanielRicciardo = 3,
        LandoNorris = 4,
        PierreGasly = 10,
        SergioPerez = 11,
        FernandoAlonso = 14,
        CharlesLeclerc = 16,
        JulesBianchi = 17,
        LanceStroll = 18,
        KevinMagnussen = 20,
        YukiTsunoda = 22,
        AlexAlbon = 23,
        ZhouGuanyu = 24,
        NicoHulkenberg = 27,
        EstebanOcon = 31,
        MaxVerstappen = 33,
        FrancoColapinto = 43,
        LewisHamilton = 44,
        CarlosSainz = 55,
        GeorgeRussell = 63,
        ValtteriBottas = 77,
        OscarPiastri = 81,
        OliverBearman = 87
    }
}
