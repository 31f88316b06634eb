// Creates blob containers in the Azurite emulator, as a user creates them before a run.
// Usage: node create-containers.js <blob endpoint, e.g. http://127.0.0.1:10000/devstoreaccount1> <account> <key> <container>...
const { BlobServiceClient, StorageSharedKeyCredential } = require("@azure/storage-blob");

const [endpoint, account, key, ...containers] = process.argv.slice(2);
const service = new BlobServiceClient(endpoint, new StorageSharedKeyCredential(account, key));

(async () => {
  for (const name of containers) {
    await service.getContainerClient(name).createIfNotExists();
    console.log(`container ${name} ready`);
  }
})().catch((e) => { console.error(e.message); process.exit(1); });
