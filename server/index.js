// The app's backend: the real Parse Server on PostgreSQL + PostGIS, files on disk, listening on
// 127.0.0.1 only. Password-reset mail goes to a mail stand-in that writes it to this log. On start
// it lays out the app's classes (schema.json) and, when the Challenge class is empty, the seed rows
// (seed.json).
// Settings: DORRIDEX_DATABASE_URI, DORRIDEX_SERVER_PORT, DORRIDEX_SERVER_DATA.
const fs = require('fs');
const path = require('path');

// The server keeps its files (files/) and logs (logs/) in its data folder.
const dataDir = path.resolve(process.env.DORRIDEX_SERVER_DATA || path.join(__dirname, 'data'));
fs.mkdirSync(dataDir, { recursive: true });
process.chdir(dataDir);

const express = require('express');
const { ParseServer } = require('parse-server');
const FSFilesAdapter = require('@parse/fs-files-adapter');

const port = Number(process.env.DORRIDEX_SERVER_PORT || 1337);
const serverURL = `http://127.0.0.1:${port}/1`;
const appId = 'YOUR_PARSE_APPLICATION_ID';
const masterKey = 'dorridex-master-key';

// The mail stand-in: nothing is sent, the mail is written to the log.
const mailAdapter = {
  sendMail: async ({ to, subject, text }) => {
    console.log(`[mail] to ${to}: ${subject}\n${text}`);
  },
};

async function api(method, route, body) {
  const response = await fetch(serverURL + route, {
    method,
    headers: { 'X-Parse-Application-Id': appId, 'X-Parse-Master-Key': masterKey, 'Content-Type': 'application/json' },
    body: body === undefined ? undefined : JSON.stringify(body),
  });
  const json = await response.json();
  if (!response.ok) throw new Error(`${method} ${route}: ${JSON.stringify(json)}`);
  return json;
}

async function layOutSchema() {
  const schema = require('./schema.json');
  const existing = (await api('GET', '/schemas')).results;
  for (const [className, fields] of Object.entries(schema)) {
    const current = existing.find((s) => s.className === className);
    const missing = Object.fromEntries(Object.entries(fields).filter(([name]) => !current || !current.fields[name]));
    if (!current) await api('POST', `/schemas/${className}`, { className, fields: missing });
    else if (Object.keys(missing).length) await api('PUT', `/schemas/${className}`, { className, fields: missing });
  }
}

async function seed() {
  const { results } = await api('GET', '/classes/Challenge?limit=1');
  if (results.length > 0) return;
  const rows = require('./seed.json');
  for (const [className, list] of Object.entries(rows)) {
    for (const row of list) await api('POST', `/classes/${className}`, row);
  }
  console.log('[seed] challenges and translations added');
}

// A password reset for an e-mail that no user has answers the e-mail-not-found error.
async function unknownEmailOnReset(request, response, next) {
  const email = request.body && request.body.email;
  if (typeof email === 'string') {
    const where = encodeURIComponent(JSON.stringify({ email }));
    const { results } = await api('GET', `/users?where=${where}&limit=1`);
    if (results.length === 0) {
      response.status(400).json({ code: 205, error: `No user found with email ${email}.` });
      return;
    }
  }
  next();
}

(async () => {
  const server = new ParseServer({
    appId,
    masterKey,
    dotNetKey: 'YOUR_PARSE_CLIENT_KEY',
    masterKeyIps: ['127.0.0.1', '::1'],
    databaseURI: process.env.DORRIDEX_DATABASE_URI || 'postgres://dorridex:dorridex@127.0.0.1:5432/dorridex',
    filesAdapter: new FSFilesAdapter(),
    serverURL,
    publicServerURL: serverURL,
    mountPath: '/1',
    appName: 'Dorridex',
    emailAdapter: mailAdapter,
    allowClientClassCreation: false,
    // Users read each other's profiles (the match lists query users).
    enforcePrivateUsers: false,
    passwordPolicy: { resetPasswordSuccessOnInvalidEmail: false },
    logLevel: 'warn',
    logsFolder: 'logs',
  });
  await server.start();
  const app = express();
  app.post('/1/requestPasswordReset', express.json({ type: () => true }), (request, response, next) =>
    unknownEmailOnReset(request, response, next).catch(next));
  app.use('/1', server.app);
  await new Promise((resolve) => app.listen(port, '127.0.0.1', resolve));
  await layOutSchema();
  await seed();
  console.log(`[server] ready on ${serverURL}`);
})().catch((error) => {
  console.error(error);
  process.exit(1);
});
