-- Control database LogManejoSistema.db: the tables and columns that the program writes and reads.
CREATE TABLE IF NOT EXISTS ErroresEnvio (Clave TEXT, Tipo TEXT, Mensaje TEXT, Path TEXT, Fecha TEXT, Hora TEXT);
CREATE TABLE IF NOT EXISTS HaciendaFlowLog (Fecha TEXT, Hora TEXT, Path TEXT, Clave TEXT, Evento TEXT);
CREATE TABLE IF NOT EXISTS EjecucionesFirma (Clave TEXT, STATUS TEXT);
